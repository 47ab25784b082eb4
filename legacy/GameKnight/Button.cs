/*
 * Shows one remappable key binding as a label plus a read-only text box, and keeps it in the
 * controller's config file. The constructor loads the saved key under the controller's name and
 * this control's Name, falling back to the given default. Every later assignment to Key raises
 * KeyChanged, which refreshes the box's text and writes the key back. Pressing any key while the
 * box has focus becomes the new binding, and focus enter and leave swap the box between highlight
 * and normal colors.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GameKnight
{
    public sealed class Button : Panel
    {
        public Keys Key
        {
            get
            {
                return KeyProperty;
            }
            private set
            {
                KeyProperty = value;
                if (KeyChanged != null)
                {
                    KeyChanged(this, System.EventArgs.Empty);
                }
            }
        }
        private event System.EventHandler KeyChanged = null;
        private readonly IController Controller = null;
        private Keys KeyProperty = Keys.None;
        private readonly Label Label = new Label();
        public readonly string Name = "";
        private readonly TextBox TextBox = new TextBox();
        public Button(IController Controller, string Name, Keys Key)
        {
            this.Controller = Controller;
            this.Name = Name;
            // Subscribed before Key is first assigned, so the loaded value is shown in the box and
            // saved right away.
            KeyChanged += KeyChangedEvent;
            this.Key = (Keys)Controller.Console.ConfigFile.ReadInt(Controller.Name, Name, (int)Key);
            Size = new Size(160, 32);
            Label.Text = Name + ":";
            Label.Bounds = new Rectangle(4, 8, 54, 24);
            Controls.Add(Label);
            TextBox.ReadOnly = true;
            TextBox.TextAlign = HorizontalAlignment.Center;
            TextBox.Bounds = new Rectangle(62, 4, 94, 24);
            TextBox.BackColor = SystemColors.Window;
            TextBox.ForeColor = SystemColors.WindowText;
            TextBox.Enter += TextBoxEnterEvent;
            TextBox.Leave += TextBoxLeaveEvent;
            TextBox.KeyDown += TextBoxKeyDownEvent;
            Controls.Add(TextBox);
        }
        private void KeyChangedEvent(object Sender, System.EventArgs Arguments)
        {
            TextBox.Text = Key.ToString();
            Controller.Console.ConfigFile.WriteInt(Controller.Name, Name, (int)Key);
        }
        private void TextBoxEnterEvent(object Sender, System.EventArgs Arguments)
        {
            TextBox.BackColor = SystemColors.Highlight;
            TextBox.ForeColor = SystemColors.HighlightText;
        }
        private void TextBoxKeyDownEvent(object Sender, KeyEventArgs Arguments)
        {
            // KeyCode carries no modifier flags, so pressing Shift+A binds just A.
            Key = Arguments.KeyCode;
        }
        private void TextBoxLeaveEvent(object Sender, System.EventArgs Arguments)
        {
            TextBox.BackColor = SystemColors.Window;
            TextBox.ForeColor = SystemColors.WindowText;
        }
    }
}
