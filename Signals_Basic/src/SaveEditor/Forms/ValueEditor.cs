using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Signals_Basic.SaveEditor.Forms
{
    /// <summary>
    /// Edits one field of an object of a save: the value is shown as text, and the button writes
    /// the text back, converted to the field's type.
    /// </summary>
    public class ValueEditor : UserControl
    {
        private readonly FieldInfo field;
        private readonly object owner;
        private readonly TextBox valueBox = new TextBox();

        public ValueEditor(FieldInfo field, object owner, string buttonText, string fieldName, string typeName)
        {
            this.field = field;
            this.owner = owner;
            Dock = DockStyle.Top;
            Height = 90;

            Label title = new Label();
            title.Text = typeName + "." + fieldName + " (" + field.FieldType.Name + ")";
            title.Location = new Point(6, 6);
            title.AutoSize = true;
            Controls.Add(title);

            object value = field.GetValue(owner);
            valueBox.Text = value == null ? "" : value.ToString();
            valueBox.Location = new Point(6, 30);
            valueBox.Width = 260;
            Controls.Add(valueBox);

            Button commit = new Button();
            commit.Text = buttonText;
            commit.Location = new Point(6, 58);
            commit.Click += commit_Click;
            Controls.Add(commit);
        }

        private void commit_Click(object sender, EventArgs e)
        {
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(field.FieldType);
                field.SetValue(owner, converter.ConvertFromString(valueBox.Text));
                valueBox.BackColor = SystemColors.Window;
            }
            catch (Exception ex)
            {
                // A text that does not convert leaves the field as it was.
                valueBox.BackColor = Color.MistyRose;
                MessageBox.Show(ex.Message);
            }
        }
    }
}
