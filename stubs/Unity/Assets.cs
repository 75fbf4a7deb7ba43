// Stand-in for Unity's art assets: textures, sprites and fonts keep their state and draw nothing (missing art is a
// blank placeholder).
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
	}

	public class Font : Object
	{
	}
}
