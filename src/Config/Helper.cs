/*
 * WinForms message box helpers: MessageBox defaults the caption to the owner form's title, so
 * owner must be non-null when no caption is passed, and ErrorBox shows an exception's message with
 * a fixed caption and the hand icon.
 */
using System.Windows.Forms;


namespace Renvitec.Config
{
    internal class Helper
    {
        public static DialogResult MessageBox(Form owner, string text, string caption = null, MessageBoxIcon icon = MessageBoxIcon.Information, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            if (caption == null) caption = owner.Text;

            return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon);
        }

        public static DialogResult ErrorBox(Form owner, System.Exception e)
        {
            return MessageBox(owner, e.Message
                , "Błąd"
                , MessageBoxIcon.Hand);
        }
    }
}
