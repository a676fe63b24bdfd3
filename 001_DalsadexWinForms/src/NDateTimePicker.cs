/*
 * Extends the date picker so that a data binding sees the picked date through BindingValue, with
 * the minimum date standing for a database null when MinValueIsDBNull is set. Every change of
 * Value flows through OnValueChanged into the BindingValue setter. The setter compares the date
 * against the last recorded one in _oldValue and raises BindingValueChanged only on a real change.
 * A context menu built in the constructor lets the user jump to the minimum date or to today, and
 * both choices go through the same Value path.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing;
using System.Security.Permissions;

namespace Dalsadex.WinForms
{
    #region NDateTimePicker
    [DefaultEvent("BindingValueChanged")]
    [DefaultProperty("BindingValue")]
    [ToolboxBitmap(typeof(DateTimePicker))]
    public class NDateTimePicker : DateTimePicker
    {
        /// <summary>
        /// Last date passed through the BindingValue setter; it starts at DateTime.MinValue, so a
        /// first date different from it counts as a change.
        /// </summary>
        DateTime _oldValue = DateTime.MinValue;
        bool _minValueIsDBNull = true;
        private ContextMenu contextMenu1;
        private MenuItem menuItem1;
        private MenuItem menuItem2;

        public NDateTimePicker()
        {
            // 
            // contextMenu1
            // 
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();

            // 
            // menuItem1
            // 
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem1.Text = "MinValue";
            this.menuItem1.Click +=new EventHandler(menuItem1_Click);

            // 
            // menuItem2
            // 
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem2.Text = "Today";
            this.menuItem2.Click +=new EventHandler(menuItem2_Click);

            //Add items to menu
            contextMenu1.MenuItems.Add(this.menuItem1);
            contextMenu1.MenuItems.Add(this.menuItem2);

            //Assign the new menu to the control
            this.ContextMenu = contextMenu1;

        }

        private bool _inputErrorThrowsException = false;
        /// <summary>
        /// True to throw exception when cannot convert text to DateTime.
        /// </summary>
        [DefaultValue(false),
        Category("Behavior"),
        Description("True to throw exception when cannot convert text to DateTime.")]
        public bool InputErrorThrowsException {
            get { return _inputErrorThrowsException; }
            set { _inputErrorThrowsException = value;
            }
        }

        [Category("Behavior"),
        DefaultValue(true),
        Description("Min Date result in DBNull for BindingValue.")]
        public bool MinValueIsDBNull
        {
            get { return _minValueIsDBNull; }
            set { _minValueIsDBNull = value;
            }
        }

        [Bindable(true)]
        public virtual object BindingValue {
            get { 
                // Only the getter maps the minimum date to DBNull; otherwise it returns the
                // displayed text, a string, not the DateTime.
                if (_minValueIsDBNull)
                {
                    if (this.Value.Equals(MinDate))
                    {
                        return DBNull.Value;
                    }
                }
                return base.Text; 
            }
            set {
                // Null or empty input resets the picker to MinDate, which re-enters this setter
                // through OnValueChanged, this time with a DateTime.
                if (value == null) {
                    Value = MinDate;
                    return;
                }
                if (value.ToString().Length == 0) {
                    Value = MinDate;
                    return;
                }
                try {
                    DateTime oldValue = _oldValue;
                    DateTime newValue = oldValue;
                    // A DateTime is taken as is; anything else is parsed from its string, and a
                    // parse failure lands in the catch below.
                    if (typeof(DateTime) == value.GetType()) {
                        newValue = (DateTime)value;
                    } else {
                        newValue = DateTime.Parse(value.ToString());
                    }
                    if (! oldValue.Equals(newValue)) {
                        // Recording the new date before assigning Value matters: the assignment
                        // fires OnValueChanged, which calls this setter again with the same date,
                        // finds it equal to _oldValue and stops, so the event is raised once.
                        _oldValue = newValue;
                        if (! this.Value.Equals(newValue)) {
                            Value = newValue;
                        }
                        OnBindingValueChanged(EventArgs.Empty);
                    }
                } catch (Exception ex) {
                    // With the default false, unparsable input is dropped and Value stays as it
                    // was.
                    if (InputErrorThrowsException) {
                        throw new ArgumentException("Error converting Text '" + value.ToString() + "' to DateTime.",
                                                    "Text", ex);
                    } else {
                        // drop input and conversion error
                    }
                }
            }
        }
        public event EventHandler BindingValueChanged;
        protected virtual void OnBindingValueChanged(EventArgs e) {
            if (BindingValueChanged != null) {
                BindingValueChanged(this, e);
            }
        }
        protected override void OnValueChanged(EventArgs eventargs) {
            // Every Value change, from the user or from code, reaches the binding logic here
            // before ValueChanged listeners run.
            this.BindingValue = this.Value;
            base.OnValueChanged(eventargs);
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // With MinValueIsDBNull set, this makes BindingValue report DBNull.
            Value = MinDate;
        }
        private void menuItem2_Click(object sender, EventArgs e)
        {
            Value = DateTime.Today;
        }

    }

    #endregion
}
