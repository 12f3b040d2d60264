/*
 * Runs the CreateParameters program in a throwaway working directory and checks what it writes. It
 * expects ten set folders, each with an Instances.txt table of 16 rows on a grid of machine and
 * date counts. Each set must also hold 16 instance folders whose files load through Instance with
 * matching sizes, sorted delivery dates and a param.txt consistent with the job data.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class CreateParametersTests
    {
        [Fact]
        public void MainWritesTenSetsOfSixteenInstancesOnTheGrid()
        {
            using var directory = new WorkingDirectory();
            // Main is static and not public, so it is found by reflection and invoked with an
            // empty argument array.
            typeof(CreateParameters.Program).GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });

            for (int set = 1; set <= 10; set++)
            {
                string setPath = Path.Combine(directory.Path, "Sets", "Set" + set);
                string[] rows = File.ReadAllLines(Path.Combine(setPath, "Instances.txt"));
                // A header line plus one row per instance gives 17 lines.
                Assert.Equal(17, rows.Length);
                for (int ins = 1; ins <= 16; ins++)
                {
                    // Rows follow the loop nesting: machines outermost, then dates, utilisation and CDD.
                    string[] row = rows[ins].Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
                    // For example, Ins9 gives 6 machines (9 > 8) and 8 dates ((9 - 1) % 8 = 0 <
                    // 4), while Ins5 gives 5 machines and 10 dates ((5 - 1) % 8 = 4).
                    Assert.Equal(new[] { "Ins" + ins, "80", ins <= 8 ? "5" : "6", (ins - 1) % 8 < 4 ? "8" : "10" }, row.Take(4));

                    var instance = new Instance(Path.Combine(setPath, "Ins" + ins));
                    Assert.Equal(80, instance.Jobs);
                    Assert.Equal(int.Parse(row[2]), instance.Machines);
                    Assert.Equal(int.Parse(row[3]), instance.Dates);
                    Assert.Equal(instance.Dates, instance.DelDates.Length);
                    Assert.Equal(instance.DelDates.OrderBy(d => d), instance.DelDates);
                    Assert.Equal(instance.DeltaS, instance.DelDates.Last());
                    // The second value in param.txt, which Instance does not read, must equal the
                    // longest processing time.
                    Assert.Equal(instance.P.Max(), double.Parse(File.ReadAllLines(Path.Combine(setPath, "Ins" + ins, "param.txt"))[1]));
                    foreach (double[] column in new[] { instance.Size, instance.Ready, instance.Early, instance.Tardy, instance.P, instance.Due })
                    {
                        Assert.Equal(80, column.Length);
                    }
                }
            }
        }
    }
}
