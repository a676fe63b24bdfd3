/*
 * Example of the library: an NDataGrid with a text, a combo box and a check box column, an
 * NDateTimePicker bound through BindingValue, and a ReadOnlyGroup switched by a check box.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Dalsadex.WinForms;

namespace Example
{
    public class ExampleForm : Form
    {
        public ExampleForm()
        {
            // Lookup table for the combo box column. Its Id values are what the CityId column of
            // people holds, and its City text is what the cell shows.
            DataTable cities = new DataTable("cities");
            cities.Columns.Add("Id", typeof(int));
            cities.Columns.Add("City", typeof(string));
            cities.Rows.Add(1, "Berlin");
            cities.Rows.Add(2, "Hamburg");
            cities.Rows.Add(3, "Munich");

            // The table name "people" must equal tableStyle.MappingName, or the grid ignores the
            // table style and shows its default columns instead.
            DataTable people = new DataTable("people");
            people.Columns.Add("Name", typeof(string));
            people.Columns.Add("CityId", typeof(int));
            people.Columns.Add("Active", typeof(bool));
            people.Columns.Add("Born", typeof(DateTime));
            people.Rows.Add("Anna", 1, true, new DateTime(1980, 5, 1));
            people.Rows.Add("Ben", 2, false, new DateTime(1975, 9, 12));
            people.Rows.Add("Clara", 3, true, new DateTime(1990, 1, 30));

            DataGridTextBoxColumnEx nameColumn = new DataGridTextBoxColumnEx();
            nameColumn.HeaderText = "Name";
            nameColumn.MappingName = "Name";
            nameColumn.Width = 100;
            DataGridComboBoxColumn cityColumn = new DataGridComboBoxColumn();
            cityColumn.HeaderText = "City";
            // The cell stores the integer CityId. The combo box translates it through ValueMember
            // and DisplayMember, so CityId 2 shows as "Hamburg".
            cityColumn.MappingName = "CityId";
            cityColumn.DataSource = cities;
            cityColumn.ValueMember = "Id";
            cityColumn.DisplayMember = "City";
            cityColumn.Width = 100;
            // Active is a bool column, so the default TrueValue and FalseValue of the bool column
            // style match the stored values without being set.
            DataGridCheckBoxColumn activeColumn = new DataGridCheckBoxColumn();
            activeColumn.HeaderText = "Active";
            activeColumn.MappingName = "Active";
            activeColumn.Width = 50;

            NDataGridTableStyle tableStyle = new NDataGridTableStyle();
            tableStyle.MappingName = "people";
            // The grid shows the columns in this array's order. Born has no column style, so it
            // only appears through the date picker.
            tableStyle.GridColumnStyles.AddRange(new DataGridColumnStyle[] { nameColumn, cityColumn, activeColumn });
            NDataGrid grid = new NDataGrid();
            grid.Bounds = new Rectangle(8, 8, 300, 150);
            grid.TableStyles.Add(tableStyle);
            grid.DataSource = people;

            NDateTimePicker born = new NDateTimePicker();
            born.Bounds = new Rectangle(8, 170, 200, 20);
            // The binding uses the same DataTable object as grid.DataSource, so both share one
            // CurrencyManager, and the picker follows the row that is current in the grid.
            born.DataBindings.Add("BindingValue", people, "Born");
            TextBox note = new TextBox();
            note.Bounds = new Rectangle(8, 200, 200, 20);
            note.Text = "Note";

            ReadOnlyGroup group = new ReadOnlyGroup();
            // Only born and note join the group. The grid and the readOnly check box stay outside
            // it.
            group.SetIsInGroup(born, true);
            group.SetIsInGroup(note, true);
            CheckBox readOnly = new CheckBox();
            readOnly.Bounds = new Rectangle(8, 230, 200, 20);
            readOnly.Text = "Read only";
            // The delegate captures readOnly and group, so each toggle copies the current Checked
            // state into group.ReadOnly.
            readOnly.CheckedChanged += delegate { group.ReadOnly = readOnly.Checked; };

            Text = "Dalsadex.WinForms";
            ClientSize = new Size(316, 260);
            // The bindings added earlier come into effect once the controls join the form, which
            // supplies their BindingContext.
            Controls.AddRange(new Control[] { grid, born, note, readOnly });
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for the clipboard, drag
        /// and drop and the common dialogs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
