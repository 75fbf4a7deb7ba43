// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions): a UI graphic that keeps the points of
// its line and draws nothing.
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		[SerializeField] Vector2[] m_points = new Vector2[0];

		public Vector2[] Points { get { return m_points; } set { m_points = value ?? new Vector2[0]; } }
	}
}
