/*
 * Extends the combo box for typed input. In DropDown style a typed character completes the text to
 * the first list entry that starts with it, and the completed rest is selected, so the next
 * character replaces it. With DisableEntryNotInList a character that would leave text no entry
 * starts with is refused. CharacterCasing changes typed characters and the entries' shown text, and
 * ShowDropDownDuringInput drops the list down as soon as the user types.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dalsadex.WinForms
{
    /// <summary>
    /// ComboBox with auto completion, entry restriction and character casing.
    /// </summary>
    [ToolboxBitmap(typeof(ComboBox))]
    public class NComboBox : ComboBox
    {
        private bool _showDropDownDuringInput = false;
        private bool _autoComplete = true;
        private bool _disableEntryNotInList = false;
        private CharacterCasing _characterCasing = CharacterCasing.Normal;

        [DefaultValue(false), Category("Behavior"),
        Description("Drops the list down while the user types.")]
        public bool ShowDropDownDuringInput {
            get { return _showDropDownDuringInput; }
            set { _showDropDownDuringInput = value; }
        }

        [DefaultValue(true), Category("Behavior"),
        Description("Determine whether the edit portion supports autocompletion or not, applies only when DropDownStyle is DropDown")]
        public bool AutoComplete {
            get { return _autoComplete; }
            set { _autoComplete = value; }
        }

        [DefaultValue(false), Category("Behavior"),
        Description("Disable data entry/typing if value is not in list.  Only work if AutoComplete is enabled.")]
        public bool DisableEntryNotInList {
            get { return _disableEntryNotInList; }
            set { _disableEntryNotInList = value; }
        }

        [DefaultValue(CharacterCasing.Normal), Category("Behavior"),
        Description("Determines whether the edit portion modifies the case of characters as they are typed and also the case of the characters in the list portion")]
        public CharacterCasing CharacterCasing {
            get { return _characterCasing; }
            set {
                _characterCasing = value;
                // The entries' shown text passes through OnFormat only while formatting is on.
                FormattingEnabled = true;
                Invalidate();
            }
        }

        private string ApplyCasing(string text) {
            if (_characterCasing == CharacterCasing.Upper)
                return text.ToUpper();
            if (_characterCasing == CharacterCasing.Lower)
                return text.ToLower();
            return text;
        }

        /// <summary>
        /// Gives each entry's shown text the CharacterCasing.
        /// </summary>
        protected override void OnFormat(ListControlConvertEventArgs e) {
            base.OnFormat(e);
            if (e.Value != null) {
                e.Value = ApplyCasing(e.Value.ToString());
            }
        }

        /// <summary>
        /// Writes a typed character into the text itself, cased, completed and checked against the
        /// list; the key is then handled here. Control characters other than Backspace are left to
        /// the base.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e) {
            base.OnKeyPress(e);
            if (e.Handled || (Char.IsControl(e.KeyChar) && e.KeyChar != '\b'))
                return;
            if (_showDropDownDuringInput && !DroppedDown)
                DroppedDown = true;
            if (Char.IsControl(e.KeyChar) || DropDownStyle != ComboBoxStyle.DropDown)
                return;

            string typed = Text.Substring(0, SelectionStart) + ApplyCasing(e.KeyChar.ToString());
            string text = typed + Text.Substring(SelectionStart + SelectionLength);
            int selectionLength = 0;
            e.Handled = true;
            if (_autoComplete) {
                int index = FindString(text);
                if (index >= 0) {
                    text = GetItemText(Items[index]);
                    selectionLength = text.Length - typed.Length;
                } else if (_disableEntryNotInList) {
                    return;
                }
            }
            Text = text;
            SelectionStart = typed.Length;
            SelectionLength = selectionLength;
        }
    }
}
