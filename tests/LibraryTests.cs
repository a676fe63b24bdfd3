/*
 * Tests put the library's controls on a shown form and check their visible state and the DataTable
 * rows behind them. People gives a three-row table, and Grid binds it to an NDataGrid whose only
 * table style takes the table's name, so the column styles passed in are the ones displayed. Grid
 * edits are committed by moving CurrentCell to another cell, and the test then reads the row back.
 * Some tests add ColumnChanging handlers that throw for one value, to check that a refused value
 * is not stored and not reported through CellValueChanged. The last test reaches
 * CollectionEditor's non-public CreateNewItemTypes by reflection to see which types the designer
 * editors offer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Dalsadex.WinForms;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Active holds the strings "Y" and "N", so a check box column whose TrueValue and
        /// FalseValue are those strings compares and stores them unchanged. CityId 1 to 3 matches
        /// the Id column of the cities table in the combo test.
        /// </summary>
        private static DataTable People()
        {
            DataTable people = new DataTable("people");
            people.Columns.Add("Name", typeof(string));
            people.Columns.Add("CityId", typeof(int));
            people.Columns.Add("Active", typeof(string));
            people.Rows.Add("abc", 1, "Y");
            people.Rows.Add("def", 2, "N");
            people.Rows.Add("ghi", 3, "Y");
            return people;
        }

        /// <summary>
        /// The style's MappingName is taken from table.TableName, so it matches the table that is
        /// later set as DataSource. The table style is added before the data source is set.
        /// </summary>
        private static NDataGrid Grid(DataTable table, params DataGridColumnStyle[] columns)
        {
            NDataGridTableStyle tableStyle = new NDataGridTableStyle();
            tableStyle.MappingName = table.TableName;
            tableStyle.GridColumnStyles.AddRange(columns);
            NDataGrid grid = new NDataGrid();
            grid.Bounds = new Rectangle(0, 0, 400, 200);
            grid.TableStyles.Add(tableStyle);
            grid.DataSource = table;
            return grid;
        }

        /// <summary>
        /// The fixed width of 100 keeps two or three columns within the 400 pixel wide grid.
        /// </summary>
        private static DataGridTextBoxColumnEx TextColumn(string mappingName)
        {
            DataGridTextBoxColumnEx column = new DataGridTextBoxColumnEx();
            column.MappingName = mappingName;
            column.Width = 100;
            return column;
        }

        [Fact]
        public void TextColumnRaisesItsCellEvents()
        {
            DataTable people = People();
            DataGridTextBoxColumnEx name = TextColumn("Name");
            DataGridTextBoxColumnEx city = TextColumn("CityId");
            NDataGrid grid = Grid(people, name, city);
            using (Form form = Ui.Show(grid))
            {
                // The handler reads cancelEdit each time it runs, so setting the flag to false
                // later lets edits start without subscribing again.
                bool cancelEdit = true;
                name.CellEditing += delegate(object sender, DataGridCellChangeEventArgs e) { e.Cancel = cancelEdit; };
                // With Cancel set by CellEditing, moving to row 1 must leave the column's text box
                // hidden.
                grid.CurrentCell = new DataGridCell(1, 0);
                Ui.Pump();
                Assert.False(name.TextBox.Visible);

                cancelEdit = false;
                // While cancel is true, "abd" typed over the selected "abc" is committed by moving
                // to column 1. CellValueChanging still records "abc>abd" as
                // CurrentValue>ProposedValue, but the row keeps "abc" and CellValueChanged is not
                // raised.
                bool cancel = true;
                string changing = null, changed = null;
                name.CellValueChanging += delegate(object sender, DataGridCellChangeEventArgs e)
                {
                    changing = e.CurrentValue + ">" + e.ProposedValue;
                    e.Cancel = cancel;
                };
                // The handler reads the row, not the event arguments, so the test proves that the
                // value is already stored when the event is raised.
                name.CellValueChanged += delegate(object sender, DataGridCellChangeEventArgs e) { changed = (string)people.Rows[0]["Name"]; };
                grid.CurrentCell = new DataGridCell(0, 0);
                Ui.Pump();
                Assert.True(name.TextBox.Visible);
                name.TextBox.SelectAll();
                Ui.Type("abd");
                grid.CurrentCell = new DataGridCell(0, 1);
                Ui.Pump();
                Assert.Equal("abc>abd", changing);
                Assert.Equal("abc", people.Rows[0]["Name"]);
                Assert.Null(changed);

                cancel = false;
                grid.CurrentCell = new DataGridCell(0, 0);
                Ui.Pump();
                name.TextBox.SelectAll();
                Ui.Type("abd");
                grid.CurrentCell = new DataGridCell(0, 1);
                Ui.Pump();
                Assert.Equal("abd", changed);

                // Text that is no number, and a number that the row refuses, are not reported as stored.
                people.ColumnChanging += delegate(object sender, DataColumnChangeEventArgs e)
                {
                    // The boxed int 9 equals only an int 9, so the handler refuses only a
                    // converted CityId of 9. It sees every column of the table, but other values
                    // pass.
                    if (9.Equals(e.ProposedValue))
                        throw new ArgumentException("9");
                };
                List<string> reported = new List<string>();
                city.CellValueChanged += delegate(object sender, DataGridCellChangeEventArgs e) { reported.Add(e.Cell.RowNumber + ":" + e.ProposedValue); };
                // In each pass, row 1's CityId is edited and committed by moving to row 2. "xyz"
                // does not convert to an int, and "9" is refused by the handler. Neither may
                // appear in reported, and the row must keep 2.
                foreach (string text in new string[] { "xyz", "9" })
                {
                    grid.CurrentCell = new DataGridCell(1, 1);
                    Ui.Pump();
                    city.TextBox.SelectAll();
                    Ui.Type(text);
                    grid.CurrentCell = new DataGridCell(2, 1);
                    Ui.Pump();
                    Assert.DoesNotContain("1:" + text, reported);
                }
                Assert.Equal(2, people.Rows[1]["CityId"]);
            }
        }

        [Fact]
        public void TextColumnPaintsWithTheHandlersBrushesAndFont()
        {
            DataGridTextBoxColumnEx name = TextColumn("Name");
            NDataGrid grid = Grid(People(), name);
            name.CellPainting += delegate(object sender, DataGridCellPaintEventArgs e)
            {
                // Only row 1 gets the red brush and the other font; the other rows paint with
                // their defaults.
                if (e.Cell.RowNumber == 1)
                {
                    e.BackBrush = new SolidBrush(Color.Red);
                    e.TextFont = new Font(FontFamily.GenericSansSerif, 8);
                }
            };
            using (Form form = Ui.Show(grid))
            using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
            {
                // The pixel 3 in from a cell's bottom-right corner lies clear of the left-aligned
                // text and the grid lines, so it shows the back brush.
                grid.DrawToBitmap(bitmap, new Rectangle(0, 0, grid.Width, grid.Height));
                Rectangle cell = grid.GetCellBounds(1, 0);
                Rectangle other = grid.GetCellBounds(2, 0);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(cell.Right - 3, cell.Bottom - 3).ToArgb());
                // Row 2 had no brush change, so its corner must not be red. This shows that the
                // brush applies per cell, not to the whole column.
                Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(other.Right - 3, other.Bottom - 3).ToArgb());
            }
        }

        [Fact]
        public void ComboColumnShowsTheDisplayMemberAndStoresThePickedValue()
        {
            DataTable cities = new DataTable("cities");
            cities.Columns.Add("Id", typeof(int));
            cities.Columns.Add("City", typeof(string));
            cities.Rows.Add(1, "Berlin");
            cities.Rows.Add(2, "Hamburg");
            cities.Rows.Add(3, "Munich");
            DataGridComboBoxColumn city = new DataGridComboBoxColumn();
            city.MappingName = "CityId";
            city.DataSource = cities;
            city.ValueMember = "Id";
            city.DisplayMember = "City";
            DataTable people = People();
            NDataGrid grid = Grid(people, TextColumn("Name"), city);
            using (Form form = Ui.Show(grid))
            {
                grid.CurrentCell = new DataGridCell(1, 1);
                Ui.Pump();
                // Row 1 holds CityId 2, which the combo box shows as the display text "Hamburg".
                Assert.Equal("Hamburg", city.ComboBox.Text);

                Rectangle box = city.ComboBox.Bounds;
                // box.Right - 6 lies over the drop-down button. Two item heights below the box is
                // the third list row, Munich with Id 3, which must be stored once the cell is
                // left.
                Ui.Click(grid, new Rectangle(box.Right - 6, box.Y, 0, box.Height));
                Ui.Click(grid, new Rectangle(box.X + 20, box.Bottom + city.ComboBox.ItemHeight * 2, 0, city.ComboBox.ItemHeight));
                grid.CurrentCell = new DataGridCell(0, 0);
                Ui.Pump();
                Assert.Equal(3, people.Rows[1]["CityId"]);

                // A value that the row refuses is not reported as stored.
                people.ColumnChanging += delegate(object sender, DataColumnChangeEventArgs e)
                {
                    // Refuses Id 1, which is Berlin's.
                    if (1.Equals(e.ProposedValue))
                        throw new ArgumentException("1");
                };
                object stored = null;
                // stored records the event's CurrentValue, so it must not be 1 if the refused
                // value was never stored.
                city.CellValueChanged += delegate(object sender, DataGridCellChangeEventArgs e) { stored = e.CurrentValue; };
                grid.CurrentCell = new DataGridCell(1, 1);
                Ui.Pump();
                box = city.ComboBox.Bounds;
                Ui.Click(grid, new Rectangle(box.Right - 6, box.Y, 0, box.Height));
                // The row at box.Bottom is the first list entry, Berlin with Id 1, which the
                // ColumnChanging handler refuses. The row therefore stays at 3.
                Ui.Click(grid, new Rectangle(box.X + 20, box.Bottom, 0, city.ComboBox.ItemHeight));
                grid.CurrentCell = new DataGridCell(0, 0);
                Ui.Pump();
                Assert.Equal(3, people.Rows[1]["CityId"]);
                Assert.NotEqual(1, stored);
            }
        }

        [Fact]
        public void CheckBoxColumnRaisesCellEditingAndStoresTheToggledValue()
        {
            DataGridCheckBoxColumn active = new DataGridCheckBoxColumn();
            active.MappingName = "Active";
            // These match the strings in People. Row 0 holds "Y", so its check box starts checked.
            active.TrueValue = "Y";
            active.FalseValue = "N";
            DataTable people = People();
            NDataGrid grid = Grid(people, TextColumn("Name"), active);
            using (Form form = Ui.Show(grid))
            {
                int editing = -1;
                active.CellEditing += delegate(object sender, DataGridCellChangeEventArgs e) { editing = e.Cell.RowNumber; };
                // The test expects the first click on cell (0,1) both to start the edit, raising
                // CellEditing with row 0, and to toggle the check box. Moving to another cell then
                // stores "N".
                Ui.Click(grid, grid.GetCellBounds(0, 1));
                Assert.Equal(0, editing);
                grid.CurrentCell = new DataGridCell(1, 0);
                Ui.Pump();
                Assert.Equal("N", people.Rows[0]["Active"]);

                // Row 1 starts at "N", so the same single click is expected to store "Y".
                Ui.Click(grid, grid.GetCellBounds(1, 1));
                grid.CurrentCell = new DataGridCell(2, 0);
                Ui.Pump();
                Assert.Equal("Y", people.Rows[1]["Active"]);
            }
        }

        [Fact]
        public void ComboBoxCompletesRefusesAndCasesTypedText()
        {
            NComboBox combo = new NComboBox();
            combo.Items.AddRange(new object[] { "Berlin", "Bonn", "Hamburg" });
            using (Form form = Ui.Show(combo))
            {
                combo.Focus();
                // FindString matches "b" to "Berlin" regardless of case. Only one character was
                // typed, so the rest "erlin" is selected. The next "o" replaces that selection,
                // giving "Bo", which completes to "Bonn".
                Ui.Type("b");
                Assert.Equal("Berlin", combo.Text);
                Assert.Equal("erlin", combo.SelectedText);
                Ui.Type("o");
                Assert.Equal("Bonn", combo.Text);

                combo.DisableEntryNotInList = true;
                // "x" replaces the selected "nn", giving "Box", which no entry starts with.
                // DisableEntryNotInList refuses the character, and the text stays "Bonn".
                Ui.Type("x");
                Assert.Equal("Bonn", combo.Text);

                combo.CharacterCasing = CharacterCasing.Upper;
                // The text is cleared so that the next character starts from an empty box rather
                // than being added to "Bonn".
                combo.Text = "";
                // Upper casing turns "h" into "H", which completes to Hamburg. The item text
                // passes through OnFormat and comes back as "HAMBURG", as "Berlin" comes back as
                // "BERLIN".
                Ui.Type("h");
                Assert.Equal("HAMBURG", combo.Text);
                Assert.Equal("BERLIN", combo.GetItemText(combo.Items[0]));
            }
        }

        [Fact]
        public void DateTimePickerMapsItsBindingValue()
        {
            NDateTimePicker picker = new NDateTimePicker();
            using (Form form = Ui.Show(picker))
            {
                int changes = 0;
                picker.BindingValueChanged += delegate { changes++; };
                // The test expects MinDate to map to DBNull in BindingValue.
                picker.Value = picker.MinDate;
                Assert.Equal(DBNull.Value, picker.BindingValue);

                changes = 0;
                // Each assignment to BindingValue is expected to raise BindingValueChanged exactly
                // once.
                picker.BindingValue = new DateTime(2020, 2, 3);
                Assert.Equal(1, changes);
                Assert.Equal(new DateTime(2020, 2, 3), picker.Value);

                // A string that is not a date leaves Value unchanged while
                // InputErrorThrowsException is false. With the flag set, the same string throws an
                // ArgumentException.
                picker.BindingValue = "kein Datum";
                Assert.Equal(new DateTime(2020, 2, 3), picker.Value);
                picker.InputErrorThrowsException = true;
                Assert.Throws<ArgumentException>(() => picker.BindingValue = "kein Datum");

                // As asserted here, menu item 1 sets today's date and menu item 0 clears the value
                // to DBNull.
                picker.ContextMenu.MenuItems[1].PerformClick();
                Assert.Equal(DateTime.Today, picker.Value);
                picker.ContextMenu.MenuItems[0].PerformClick();
                Assert.Equal(DBNull.Value, picker.BindingValue);
            }
        }

        [Fact]
        public void DesignerEditorsOfferTheirItemTypes()
        {
            // CreateNewItemTypes is a protected instance method of CollectionEditor, so it is
            // reached by reflection and invoked with no arguments.
            MethodInfo itemTypes = typeof(CollectionEditor).GetMethod("CreateNewItemTypes", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(new Type[] { typeof(NDataGridTableStyle) },
                itemTypes.Invoke(new NDataGridTableStylesCollection(typeof(GridTableStylesCollection)), null));
            // Assert.Equal compares the arrays element by element, so the order of the offered
            // types matters too.
            Assert.Equal(new Type[] { typeof(DataGridTextBoxColumnEx), typeof(DataGridCheckBoxColumn), typeof(DataGridComboBoxColumn) },
                itemTypes.Invoke(new NDataGridColumnStylesCollection(typeof(GridColumnStylesCollection)), null));
        }
    }
}
