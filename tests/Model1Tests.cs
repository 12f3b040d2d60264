/*
 * Tests Model1 and its fixed-size variants against Instance.Check and against each other. Each
 * model is built from an instance folder, solved with SolveModel, read back through
 * GetXijVariables, GetCompletionTimes and GetObjectiveValueofModel, and released with EndModel.
 * The Main test drives the whole program by reflection over a working directory that holds only
 * Ins1.
 */
using System.IO;
using System.Linq;
using ILOG.CPLEX;
using Xunit;

namespace Tests
{
    public class Model1Tests
    {
        [Fact]
        public void SolvesAnInstanceWhereJobsCannotReachTheFirstDate()
        {
            using var directory = new WorkingDirectory();
            string path = Instance.Example(9);
            var instance = new Instance(path);
            // Job 2 cannot finish by the first delivery date even if it starts at its ready time.
            Assert.True(instance.P[2] + instance.Ready[2] > instance.DelDates[0]);

            // The flags Main sets.
            var model = new Model1.Model1(path, false, false, false, true, false);
            Assert.Equal(Cplex.Status.Optimal, model.SolveModel());
            var place = instance.Check(model.GetXijVariables(), model.GetCompletionTimes(), model.GetObjectiveValueofModel());
            for (int j = 0; j < instance.Jobs; j++)
            {
                // Every job must sit on a date it can reach from its ready time.
                Assert.True(instance.P[j] + instance.Ready[j] <= instance.DelDates[place[j].date]);
            }
            model.EndModel();
        }

        /// <summary>Writes ten jobs of total size 15 for the counts those classes fix in code.</summary>
        static void WriteTenJobs(string path, int machines, int dates)
        {
            Directory.CreateDirectory(path);
            void Write(string name, params double[] values) => File.WriteAllLines(Path.Combine(path, name), values.Select(v => v.ToString()));
            // Capacity is 5 per date and the sizes below sum to 15, so any feasible schedule needs
            // at least three dates.
            Write("param.txt", 999, 999, machines, 10, dates, 5);
            Write("jobsize.txt", 1, 2, 1, 3, 1, 2, 1, 1, 2, 1);
            Write("readytime.txt", 0, 2, 5, 9, 12, 15, 20, 24, 30, 33);
            Write("earlypenalty.txt", 1, 2, 1, 1, 3, 1, 2, 1, 1, 2);
            Write("tardypenalty.txt", 4, 3, 5, 4, 3, 6, 4, 5, 3, 4);
            Write("ProcessingTime.txt", 3, 4, 2, 5, 3, 2, 4, 3, 2, 3);
            Write("DueDate.txt", 8, 12, 14, 22, 20, 25, 32, 35, 40, 45);
            // Delivery dates are 10, 20 and so on, up to 10 times the date count.
            Write("DelDates.txt", Enumerable.Range(1, dates).Select(k => 10.0 * k).ToArray());
        }

        [Fact]
        public void TheOtherModelClassesFindModel1sOptimum()
        {
            using var directory = new WorkingDirectory();
            // Batch gets 2 machines and 5 dates. Ins2, Ins3 and Ins5 each get 1 machine, 7 dates
            // and the same jobs, so one Model1 optimum serves all three parameterless schedulers.
            WriteTenJobs("Batch", 2, 5);
            foreach (int number in new[] { 2, 3, 5 })
            {
                WriteTenJobs("Instances/Ins" + number, 1, 7);
            }
            double Optimum(string path)
            {
                var model = new Model1.Model1(path, false, false, false, true, false);
                Assert.Equal(Cplex.Status.Optimal, model.SolveModel());
                return model.GetObjectiveValueofModel();
            }

            var batch = new Model1.BatchScheduleModel("Batch");
            Assert.Equal(Cplex.Status.Optimal, batch.SolveModel());
            Assert.Equal(Optimum("Batch"), batch.GetObjectiveValueofModel(), 4);
            double optimum = Optimum("Instances/Ins2");
            var five = new Model1.InstanceFiveScheduler();
            Assert.Equal(Cplex.Status.Optimal, five.SolveModel());
            Assert.Equal(optimum, five.GetObjectiveValueofModel(), 4);
            var three = new Model1.InstanceThreeScheduler();
            Assert.Equal(Cplex.Status.Optimal, three.SolveModel());
            Assert.Equal(optimum, three.GetObjectiveValueofModel(), 4);
            var two = new Model1.InstanceTwoScheduler();
            Assert.Equal(Cplex.Status.Optimal, two.SolveModel());
            Assert.Equal(optimum, two.GetObjectiveValueofModel(), 4);
        }

        [Fact]
        public void MainKeepsTheResultsOfSolvedInstancesWhenALaterOneFails()
        {
            // Ins2 is missing, so the second instance throws.
            using var directory = new WorkingDirectory(1);
            var main = typeof(Model1.Program).GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // Main is invoked by reflection, so the exception from the missing folder reaches the
            // test wrapped and is caught by Record.Exception.
            Assert.NotNull(Record.Exception(() => main.Invoke(null, new object[] { new string[0] })));
            // The results for Ins1 must already be on disk when the run stops at Ins2.
            Assert.Contains("Ins1__ended", File.ReadAllText("result1.txt"));
            Assert.StartsWith("P", File.ReadAllText("result1excel.txt"));
        }
    }
}
