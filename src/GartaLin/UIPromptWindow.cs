/*
 * Asks a question with yes and no buttons, keeping the two answers until one button is clicked.
 */
using System;
using UnityEngine.UI;

namespace GartaLin
{
    /// <summary>
    /// Yes/no question: either button hides the window, then calls its answer.
    /// </summary>
    public class UIPromptWindow : UIWindow<UIPromptWindow>
    {
        public Text text;
        public Button yesButton;
        public Button noButton;

        Action onYes;
        Action onNo;

        protected override void Awake()
        {
            base.Awake();
            // The listeners read the fields at click time, so the answers of the latest ShowPrompt
            // are the ones called.
            yesButton.onClick.AddListener(() => Answer(onYes));
            noButton.onClick.AddListener(() => Answer(onNo));
        }

        public void ShowPrompt(string message, Action onYes, Action onNo)
        {
            text.text = message;
            this.onYes = onYes;
            this.onNo = onNo;
            Show();
        }

        void Answer(Action answer)
        {
            // Hiding first lets an answer show the prompt again without it being hidden right
            // after.
            Hide();
            answer();
        }
    }
}
