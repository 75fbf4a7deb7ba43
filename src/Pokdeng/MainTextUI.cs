/*
 * Gives static access to the table's message windows and bet progress through Singleton, which
 * Start sets. windows[0] is the main message window; its text, the fill bars, the yes/no labels
 * and the click state are all driven from here. SetText shows or hides the message, SetButton sets
 * up a yes/no choice, and ClickYes or ClickNo reports one answer to the registered listener.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
namespace Pokdeng 
{
    public class MainTextUI : MonoBehaviour {

        public static MainTextUI Singleton;
        public CanvasGroupFunction canvas;
        public Refer[] windows;
        public Image betFill;
        public CanvasGroupFunction betUI;

        void Start()
        {
            Singleton = this;
        }

        public static string SetText
        {
            get
            {
                return Singleton.windows[0].text.text;
            }
            set
            {
                // An empty value hides the canvas and the main buttons and deactivates every other
                // window's root; windows[0].root itself is left as it is.
                if (string.IsNullOrEmpty(value))
                {
                    Singleton.canvas.Show(false);
                    Singleton.windows[0].buttonRoot.SetActive(false);


                    for (int i = 1; i < Singleton.windows.Length; i++)
                        Singleton.windows[i].root.SetActive(false);
                }
                else
                {
                    Singleton.canvas.Show(true);
                    Singleton.windows[0].root.SetActive(true);
                    Singleton.windows[0].buttonRoot.SetActive(false);

                }

                Singleton.windows[0].text.text = value;
                // Any text change also resets the progress fill to 0.
                Fill = 0;

            }
        }
        public static float Fill
        {
            get
            {
                return Singleton.windows[0].fill.fillAmount;
            }
            set
            {
                // The fillRoot objects and betFill are toggled only when the value crosses zero,
                // judged by windows[0]'s current fill: 0 to 0.3 shows them, 0.3 to 0.6 leaves
                // them, and 0.6 to 0 hides them.
                if (value <= 0 && Singleton.windows[0].fill.fillAmount > 0)
                {
                    for (int i = 0; i < Singleton.windows.Length; i++)
                        Singleton.windows[i].fillRoot.SetActive(false);

                    Singleton.betFill.gameObject.SetActive(false);
                }

                if (value > 0 && Singleton.windows[0].fill.fillAmount <= 0)
                {
                    for (int i = 0; i < Singleton.windows.Length; i++)
                        Singleton.windows[i].fillRoot.SetActive(true);
                    Singleton.betFill.gameObject.SetActive(true);
                }

                for (int i = 0; i < Singleton.windows.Length; i++)
                    Singleton.windows[i].fill.fillAmount = value;

                Singleton.betFill.fillAmount = value;

            }
        }
        public static bool ShowBetUI
        {
            get
            {
                // The bet UI counts as visible when its alpha is above 0.
                return Singleton.betUI.Alpha > 0;
            }
            set
            {
                // Showing or hiding the bet UI also shows or hides the whole canvas.
                Singleton.canvas.Show(value);
                Singleton.betUI.Show(value);
            }
        }
        [System.Serializable]
        public class Refer
        {
            public GameObject root;
            public Text text;
            public Image fill;
            public GameObject fillRoot;

            public GameObject buttonRoot;
            public Text yes;
            public Text no;
            public GameObject yesFx;
            public GameObject noFx;

            public CanvasGroup canvas;

            public MyEvent OnClick;

        }
        /// <summary>
        /// A concrete UnityEvent&lt;bool&gt; subclass lets Refer.OnClick be serialized.
        /// </summary>
        [System.Serializable]
        public class MyEvent : UnityEvent<bool> { }


        public static void SetButton(string yes, string no, UnityAction<bool> onClick, int index = 0)
        {
            // Only the chosen window gets its button root shown and the new listener, but labels,
            // effects and interactable are reset on every window.
            Singleton.windows[index].buttonRoot.SetActive(true);
            Singleton.windows[index].OnClick.RemoveAllListeners();
            Singleton.windows[index].OnClick.AddListener(onClick);
            for (int i = 0; i < Singleton.windows.Length; i++)
            {
                Singleton.windows[i].yes.text = yes;
                Singleton.windows[i].no.text = no;
                Singleton.windows[i].yesFx.SetActive(false);
                Singleton.windows[i].noFx.SetActive(false);
                Singleton.windows[i].canvas.interactable = true;
            }


        }

        public void ClickYes(int index = 0)
        {
            // Clearing interactable before invoking allows one answer per SetButton; later clicks
            // return here until SetButton runs again.
            if (!windows[index].canvas.interactable) return;

            windows[index].canvas.interactable = false;
            windows[index].yesFx.SetActive(true);
            windows[index].OnClick.Invoke(true);

        }

        public void ClickNo(int index = 0)
        {
            if (!windows[index].canvas.interactable) return;
            windows[index].canvas.interactable = false;
            windows[index].noFx.SetActive(true);
            windows[index].OnClick.Invoke(false);
        }

    }

}
