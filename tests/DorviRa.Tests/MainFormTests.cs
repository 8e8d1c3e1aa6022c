/*
 * Checks the quarter list that MainForm fills from the folder typed into its private netCdfPath
 * box, and the rule tying the "all available quarters" entry to the quarter entries. Private
 * controls are reached by reflection through Field, so the tests depend on the field names
 * netCdfPath and quarters. Setting the box's Text is the only step taken before the list is read,
 * so the list has to follow that text.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DorviRa.Tests
{
    /// <summary>
    /// Builds the main window (under Xvfb where there is no screen) and works its controls as a
    /// user does.
    /// </summary>
    public class MainFormTests
    {
        private static T Field<T>(object owner, string name)
        {
            // Looks up a non-public instance field by name and casts its value.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static MainForm WithGridFolder(string folder)
        {
            MainForm form = new MainForm();
            Field<TextBox>(form, "netCdfPath").Text = folder;
            return form;
        }

        [Fact]
        public void GridFolderListsTheQuartersOfItsStageFiles()
        {
            string folder = Grids.NewFolder();
            Grids.Stage(folder, "2008_q2.nc", "2008-04-01", "0, 90", "1, 2, 3, 4, 1, 2, 3, 4");
            Grids.Stage(folder, "2008_q1.nc", "2008-01-01", "0, 90", "1, 2, 3, 4, 1, 2, 3, 4");
            // Besides the two quarter files there is a stage file not named by quarter, a DEM and
            // a non-netCDF file; none of them appears in the list.
            Grids.Stage(folder, "2008_feb_may.nc", "2008-02-01", "0, 100", "1, 2, 3, 4, 1, 2, 3, 4");
            Grids.Dem(folder, "dem.nc", "1, 2, 3, 4");
            File.WriteAllText(Path.Combine(folder, "notes.nc"), "not a netCDF file");

            using (MainForm form = WithGridFolder(folder))
            {
                CheckedListBox quarters = Field<CheckedListBox>(form, "quarters");
                // q2 is made before q1, yet the list shows them in date order after the "all"
                // entry.
                Assert.Equal(new[] { "all available quarters", "2008, q1 (January - March)", "2008, q2 (April - June)" }, quarters.Items.Cast<string>());

                // Pointing the box at a folder that does not exist empties the list.
                Field<TextBox>(form, "netCdfPath").Text = Path.Combine(folder, "missing");
                Assert.Empty(quarters.Items);
            }
        }

        [Fact]
        public void AllAvailableQuartersFollowsTheQuarters()
        {
            string folder = Grids.NewFolder();
            Grids.Stage(folder, "2008_q1.nc", "2008-01-01", "0, 90", "1, 2, 3, 4, 1, 2, 3, 4");
            Grids.Stage(folder, "2008_q2.nc", "2008-04-01", "0, 90", "1, 2, 3, 4, 1, 2, 3, 4");

            using (MainForm form = WithGridFolder(folder))
            {
                CheckedListBox quarters = Field<CheckedListBox>(form, "quarters");
                // Item 0 becomes checked only once every quarter is checked, and is unchecked
                // again as soon as one quarter is not.
                quarters.SetItemChecked(1, true);
                Assert.False(quarters.GetItemChecked(0));
                quarters.SetItemChecked(2, true);
                Assert.True(quarters.GetItemChecked(0));
                quarters.SetItemChecked(1, false);
                Assert.False(quarters.GetItemChecked(0));
                Assert.True(quarters.GetItemChecked(2));

                // Checking or unchecking item 0 sets every quarter the same way.
                quarters.SetItemChecked(0, true);
                Assert.Equal(3, quarters.CheckedItems.Count);
                quarters.SetItemChecked(0, false);
                Assert.Empty(quarters.CheckedItems);
            }
        }
    }
}
