/*
 * Modal picker that lets the user choose one string from a fixed list. The constructor fills a
 * drop-down-only combo box and preselects an item. The OK button stores the choice in SelectedItem
 * and closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace lifelineweb_addons
{
    public class SelectionForm : Form
    {
        private ComboBox comboBox;
        private Button okButton;

        public string SelectedItem { get; private set; }

        public SelectionForm(List<string> items, string selectionText, string selectedItem)
        {
            Width = 350;
            Height = 125;

            comboBox = new ComboBox
            {
                Left = 10,
                Top = 10,
                Width = 200,
                DropDownStyle = ComboBoxStyle.DropDownList
            };

            comboBox.Items.AddRange(items.ToArray());

            okButton = new Button
            {
                Text = "OK",
                Left = 10,
                Top = 40,
                Width = 100
            };
            okButton.Click += OkButton_Click;

            Controls.Add(comboBox);
            Controls.Add(okButton);

            // If selectedItem is not in the list, the combo box is left with no selection.
            if (comboBox.Items.Count > 0)
                comboBox.SelectedItem = selectedItem;

            Text = selectionText;
            StartPosition = FormStartPosition.CenterParent;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The result is null when nothing was chosen, yet the dialog still reports OK, so
            // callers must check for null.
            SelectedItem = comboBox.SelectedItem?.ToString();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
