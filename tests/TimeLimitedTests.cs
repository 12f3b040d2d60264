/*
 * Checks the TimeLimited full model against Model1's optimum on Ins2, then checks the restricted
 * PartialModel built from its machine lists. It also drives the program's Main over a directory
 * where one instance is made infeasible.
 */
using System.Collections.Generic;
using System.IO;
using ILOG.CPLEX;
using Xunit;

namespace Tests
{
    public class TimeLimitedTests
    {
        [Fact]
        public void FullModelMatchesModel1AndRestrictedModelKeepsItsObjective()
        {
            using var directory = new WorkingDirectory();
            // Two machines; one machine alone cannot deliver these jobs as cheaply.
            string path = Instance.Example(2);
            var instance = new Instance(path);

            var reference = new Model1.Model1(path, false, false, false, true, false);
            Assert.Equal(Cplex.Status.Optimal, reference.SolveModel());
            double optimum = reference.GetObjectiveValueofModel();
            reference.EndModel();

            var full = new Model1TimeLimited.TimeLimited(path);
            Assert.Equal(Cplex.Status.Optimal, full.SolveModel());
            double[,,] X = full.GetXijVariables();
            // Both models must reach the same optimum to four decimals.
            Assert.Equal(optimum, full.GetObjectiveValueofModel(), 4);
            full.EndModel();

            // The lists as Main builds them from the full model's X.
            List<int>[] jobs = instance.MachineLists(X);
            var partial = new Model1TimeLimited.PartialModel(path, jobs, 0, true);
            Assert.Equal(Cplex.Status.Optimal, partial.SolveModel());
            var place = instance.Check(partial.GetXijVariables(jobs), partial.GetCompletionTimes(), partial.GetObjectiveValueofModel());
            // The full model's own schedule fits these lists, so the restricted optimum can be no
            // worse; the 1e-6 allows for round-off.
            Assert.True(partial.GetObjectiveValueofModel() <= optimum + 1e-6);
            for (int j = 0; j < instance.Jobs; j++)
            {
                Assert.Contains(j, jobs[place[j].machine]);
            }
            partial.EndModel();
        }

        [Fact]
        public void MainGoesOnAfterAnInstanceWhoseFullModelHasNoSolution()
        {
            // Ins1 gets capacity 0, so no job fits; Ins3 is missing, so the run ends there.
            using var directory = new WorkingDirectory(1, 2);
            string[] param = File.ReadAllLines("Instances/Ins1/param.txt");
            // Position 5 of param.txt is the capacity per date, so 0 leaves room for no job.
            param[5] = "0";
            File.WriteAllLines("Instances/Ins1/param.txt", param);

            var main = typeof(Model1TimeLimited.Program).GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var ended = Record.Exception(() => main.Invoke(null, new object[] { new string[0] }));
            // Reflection wraps the exception Main throws on the missing Ins3, so the type is
            // checked on InnerException.
            Assert.IsType<DirectoryNotFoundException>(ended.InnerException);
            string log = File.ReadAllText("resulttimelimit.txt");
            // Carriage returns are stripped so the expected text matches on any line ending.
            Assert.Contains("Ins1__ended \nfull model: Infeasible", log.Replace("\r", ""));
            Assert.Contains("Ins2__ended \noptimal solution found", log.Replace("\r", ""));
        }
    }
}
