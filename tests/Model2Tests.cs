using System.IO;
using ILOG.CPLEX;
using Xunit;

namespace Tests
{
    public class Model2Tests
    {
        static double Solve(string path, out Cplex.Status status)
        {
            var instance = new Instance(path);
            // The flags Main sets: valid1 and valid3 on, no branching priority.
            var model = new Model2.Model2(path, true, false, true, false, false);
            status = model.SolveModel();
            // Model2 keeps the dummy FIRST at index 0 and LAST at J-1.
            double[,,] X = model.GetXijVariables();
            double[] C = model.GetCompletionTimes();
            var realX = new double[instance.Machines, instance.Jobs, instance.Dates];
            var realC = new double[instance.Jobs];
            for (int j = 0; j < instance.Jobs; j++)
            {
                realC[j] = C[j + 1];
                for (int i = 0; i < instance.Machines; i++)
                {
                    for (int k = 0; k < instance.Dates; k++)
                    {
                        realX[i, j, k] = X[i, j + 1, k];
                    }
                }
            }
            double objective = model.GetObjectiveValueofModel();
            instance.Check(realX, realC, objective);
            model.EndModel();
            return objective;
        }

        [Fact]
        public void SolvesAnExampleInstanceToOptimal()
        {
            using var directory = new WorkingDirectory();
            Solve(Instance.Example(4), out Cplex.Status status);
            Assert.Equal(Cplex.Status.Optimal, status);
        }

        [Fact]
        public void CapacityForcesTheCheaperJobToTheLaterDate()
        {
            using var directory = new WorkingDirectory();
            // One machine, dates 10 and 20, room for one job a date. Job 0 (p 5) finishes at 10 and
            // job 1 (p 4) at 20, so nothing waits; job 1 is late by 10 at 3 a unit: 30. The other
            // way round costs 50, and both on date 10 break the capacity.
            File.WriteAllLines("param.txt", new[] { "20", "5", "1", "2", "2", "3" });
            File.WriteAllLines("jobsize.txt", new[] { "2", "2" });
            File.WriteAllLines("readytime.txt", new[] { "1", "1" });
            File.WriteAllLines("earlypenalty.txt", new[] { "1", "1" });
            File.WriteAllLines("tardypenalty.txt", new[] { "5", "3" });
            File.WriteAllLines("ProcessingTime.txt", new[] { "5", "4" });
            File.WriteAllLines("DueDate.txt", new[] { "10", "10" });
            File.WriteAllLines("DelDates.txt", new[] { "10", "20" });

            double objective = Solve(directory.Path, out Cplex.Status status);
            Assert.Equal(Cplex.Status.Optimal, status);
            Assert.Equal(30, objective, 6);
        }

        [Fact]
        public void MainKeepsTheResultsOfSolvedInstancesWhenALaterOneFails()
        {
            // Ins2 is missing, so the second instance throws.
            using var directory = new WorkingDirectory(1);
            var main = typeof(Model2.Program).GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            Assert.NotNull(Record.Exception(() => main.Invoke(null, new object[] { new string[0] })));
            Assert.Contains("Ins1__ended", File.ReadAllText("result2.txt"));
            Assert.Contains("_1\t", File.ReadAllText("result2excel.txt"));
        }
    }
}
