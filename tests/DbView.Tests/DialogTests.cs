using System;
using System.Drawing;
using System.Windows.Forms;

using Xunit;
using static DbView.Tests.DialogDriver;

namespace DbView.Tests
{
    public class DialogTests
    {
        [Fact]
        public void SourceWindowShowsTheTextWithTheSearchTermHighlighted()
        {
            using (SourceForm2 form = new SourceForm2("proc1", "select 1\nSELECT 2", "select"))
            {
                form.Show();
                RichTextBox text = Get<RichTextBox>(form, "textSource");
                Assert.Equal("Source of proc1", form.Text);
                Assert.Equal("select 1\nSELECT 2", text.Text);
                text.Select(9, 6);
                Assert.Equal(Color.Red, text.SelectionColor);
                text.Select(7, 1);
                Assert.NotEqual(Color.Red, text.SelectionColor);
            }
        }

        [Fact]
        public void AboutShowsTheProgramsNameAndVersion()
        {
            using (AboutBox form = new AboutBox())
            {
                Assert.Equal(DialogResult.OK, Run(form, () => Get<Button>(form, "btnOk").PerformClick()));
                Assert.Equal("DbView", Get<Label>(form, "lblProduct").Text);
                Assert.Equal("Version " + typeof(AboutBox).Assembly.GetName().Version, Get<Label>(form, "lblVersion").Text);
            }
        }

        [Fact]
        public void ClipboardTemplateDialogReturnsTheEditedTemplate()
        {
            using (ClipboardTemplateForm form = new ClipboardTemplateForm("{0}"))
            {
                DialogResult result = Run(form, () =>
                {
                    Get<TextBox>(form, "textTemplate").Text = "{0}={1}";
                    Get<Button>(form, "btnOk").PerformClick();
                });
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal("{0}={1}", form.Template);
            }
        }
    }
}
