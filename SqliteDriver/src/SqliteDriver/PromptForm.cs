/*
 * Builds a modal dialog at run time and returns what the user typed. Ask creates the form, shows
 * it over the owner and, on OK, reads each box in label order. The height grows with the number of
 * labels. A call with no labels is a plain confirmation: a non-null result means OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SqliteDriver
{
    /// <summary>
    /// A small OK/Cancel dialog: a question, and one text box per label asked for.
    /// </summary>
    class PromptForm : Form
    {
        /// <summary>
        /// Holds one box per label, in label order, so Ask can pair answer i with label i.
        /// </summary>
        internal TextBox[] Boxes;
        internal Button OkButton = new Button();

        PromptForm(string question, string[] labels)
        {
            Text = "SQLite";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            // Each label row takes 28 pixels on top of a fixed 90 for the question and buttons.
            // Two labels give a height of 90 + 56 = 146.
            ClientSize = new Size(360, 90 + 28 * labels.Length);

            Label lblQuestion = new Label();
            lblQuestion.Text = question;
            lblQuestion.SetBounds(12, 12, 336, 36);
            Controls.Add(lblQuestion);

            Boxes = new TextBox[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                Label lbl = new Label();
                lbl.Text = labels[i];
                lbl.SetBounds(12, 55 + 28 * i, 90, 20);
                Boxes[i] = new TextBox();
                Boxes[i].SetBounds(105, 52 + 28 * i, 243, 20);
                Controls.Add(lbl);
                Controls.Add(Boxes[i]);
            }

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            // The buttons sit 32 pixels above the bottom edge, so they move down as rows are
            // added.
            cancel.SetBounds(273, ClientSize.Height - 32, 75, 24);
            OkButton.Text = "OK";
            OkButton.DialogResult = DialogResult.OK;
            OkButton.SetBounds(192, ClientSize.Height - 32, 75, 24);
            Controls.Add(OkButton);
            Controls.Add(cancel);
            // Enter and Escape close the dialog through these two buttons, setting the result that
            // Ask tests.
            AcceptButton = OkButton;
            CancelButton = cancel;
        }

        /// <summary>
        /// The texts typed into the boxes, or null when the user cancels.
        /// </summary>
        public static string[] Ask(object owner, string question, params string[] labels)
        {
            using (PromptForm form = new PromptForm(question, labels))
            {
                // If owner is not a window, the cast gives null and the dialog is shown without an
                // owner. Closing the window any way other than OK returns null.
                if (form.ShowDialog(owner as IWin32Window) != DialogResult.OK)
                    return null;

                string[] answers = new string[labels.Length];
                for (int i = 0; i < labels.Length; i++)
                {
                    // Answers are trimmed, so a box holding only spaces comes back as an empty
                    // string.
                    answers[i] = form.Boxes[i].Text.Trim();
                }
                return answers;
            }
        }
    }
}
