/*
 * Tests the VNS program's Main and its private helpers, which are called by reflection through
 * Call. FirstModel builds and solves the first TimeLimited model on Ins9.
 * Getsequencefromcompletiontimes turns X and completion times into per-machine sequences, and the
 * Neighborhood methods rework those sequences. UpdateCj recomputes completion times from
 * sequences, and ConvertCijtoCj reads per-machine completion times back into one array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ILOG.CPLEX;
using Xunit;
using Job = VNS_timelimited_shortversion.Job;
using Program = VNS_timelimited_shortversion.Program;

namespace Tests
{
    public class VnsTests
    {
        static object Call(string method, params object[] arguments)
        {
            // The helpers are static and not public, and any exception they throw arrives wrapped
            // in a TargetInvocationException.
            return typeof(Program).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, arguments);
        }

        /// <summary>The first full model on Ins9, as Main builds it.</summary>
        static VNS_timelimited_shortversion.TimeLimited FirstModel(out Job[] jobs, out double[] deltaK)
        {
            var instance = new Instance(Instance.Example(9));
            jobs = new Job().jobarraycreation(instance.Jobs, Instance.Example(9));
            deltaK = instance.DelDates;
            // deltaS, the longest processing time, the counts and the per-date capacity all come
            // from the instance files.
            var model = new VNS_timelimited_shortversion.TimeLimited(jobs, instance.DeltaS, instance.P.Max(), instance.Machines, instance.Jobs, instance.Dates, instance.V, deltaK);
            Assert.Equal(Cplex.Status.Optimal, model.SolveModel());
            return model;
        }

        [Fact]
        public void SearchWritesNoWorseObjectiveThanTheFirstModel()
        {
            using var directory = new WorkingDirectory(9);
            var first = FirstModel(out _, out _);
            double start = first.GetObjectiveValueofModel();
            first.EndModel();

            // Main ends in Console.ReadKey, which throws once its files are closed when input is redirected.
            var ended = Record.Exception(() => Call("Main", new object[] { new string[0] }));
            Assert.True(ended == null || ended.InnerException is InvalidOperationException, ended?.ToString());

            string[] result = File.ReadAllLines("VNSresult.txt")[0].Split('\t');
            // The first line holds the instance name and the best objective, separated by a tab.
            Assert.Equal("P623_9", result[0]);
            // The search may only improve on the first model's objective, never worsen it.
            Assert.True(double.Parse(result[1]) <= start + 1e-6);
            Assert.StartsWith("N5", File.ReadAllLines("VNSstats.txt")[5]);
        }

        [Fact]
        public void NeighbourhoodsKeepEveryJobOnExactlyOneMachine()
        {
            using var directory = new WorkingDirectory();
            var model = FirstModel(out Job[] jobs, out double[] deltaK);
            int I = model.I, J = model.J, K = model.K;
            double[,,] X = model.GetXijVariables();
            double[] cj = model.GetCompletionTimes();
            var allocation = Enumerable.Range(0, I).Select(i => new List<int>()).ToArray();
            Call("Getsequencefromcompletiontimes", model.GetCompletionTimes(), I, K, J, X, allocation);
            model.EndModel();
            double[] tardiness = jobs.Select(job => job.tardypenalty).ToArray();
            // A fixed seed makes the random neighbourhood moves repeat on every run.
            var rnd = new Random(3);

            for (int round = 0; round < 20; round++)
            {
                for (int n = 1; n <= 5; n++)
                {
                    allocation = (List<int>[])Call("Neighborhood" + n, I, J, K, allocation, jobs, X, deltaK, deltaK.Last(), rnd, jobs.Max(job => job.processingtime), cj, tardiness);
                    // After each move, every job index from 0 to J - 1 must appear in exactly one
                    // sequence.
                    Assert.Equal(Enumerable.Range(0, J), allocation.SelectMany(list => list).OrderBy(j => j));
                    // cj is updated in place, so the next neighbourhood works with completion
                    // times of the moved sequences.
                    Call("UpdateCj", allocation, jobs, cj, I);
                }
            }
        }

        [Fact]
        public void UpdateCjRunsEachMachineForwardFromReadyTimes()
        {
            Job[] jobs = new[] { (0, 5), (10, 3), (0, 4), (0, 2) }.Select(rp => new Job { readytime = rp.Item1, processingtime = rp.Item2 }).ToArray();
            double[] cj = new double[4];
            // On machine 0, job 0 ends at 5, job 1 starts at its ready time 10 and ends at 13, and
            // job 3 follows to end at 15. On machine 1, job 2 ends at 4.
            Call("UpdateCj", new[] { new List<int> { 0, 1, 3 }, new List<int> { 2 } }, jobs, cj, 2);
            // Job 1 waits for its ready time; job 3 waits for job 1.
            Assert.Equal(new double[] { 5, 13, 4, 15 }, cj);
        }

        [Fact]
        public void SequenceFollowsCompletionTimesOnTheAssignedMachine()
        {
            double[,,] X = new double[2, 3, 1];
            X[1, 0, 0] = 1;
            X[0, 1, 0] = 1;
            X[1, 2, 0] = 1;
            var allocation = new[] { new List<int> { 2 }, new List<int>() };
            // X puts job 1 on machine 0 and jobs 0 and 2 on machine 1. Sorting machine 1 by
            // completion times 2 and 9 gives 2 then 0, and the old entry 2 on machine 0 is
            // replaced.
            Call("Getsequencefromcompletiontimes", new double[] { 9, 4, 2 }, 2, 1, 3, X, allocation);
            Assert.Equal(new[] { 1 }, allocation[0]);
            Assert.Equal(new[] { 2, 0 }, allocation[1]);
        }

        [Fact]
        public void CompletionTimesSurviveASecondStageThatIsNotOptimal()
        {
            using var directory = new WorkingDirectory();
            // Both jobs are said to finish at 10 on one machine, so the first stage puts both on
            // date 10 and the per-machine model cannot sequence them by then.
            Job[] jobs = Enumerable.Range(0, 2).Select(j => new Job { processingtime = 10, jobsize = 1, earlypenalty = 1, tardypenalty = 1, duedate = 50 }).ToArray();
            var allocation = new[] { new List<int> { 0, 1 } };
            double[,] Cij = { { 10, 10 } };
            using var log = new StreamWriter("VNSlog.txt");
            var cont = (VNS_timelimited_shortversion.Container)Call("ApplyGapAndGapImprovement", 1, 2, 2, jobs, allocation, Cij, new double[] { 10, 100 }, 100.0, 10.0, 1e9, new[] { new List<int>() }, new double[2], log, 60.0);
            Assert.True(cont.gapfeasbility);
            Assert.False(cont.gap2feas);
            // Main goes on with cont.cij as its completion times.
            double[] cj = new double[2];
            // Cij holds one completion time per machine and job; copied through the allocation,
            // both jobs keep 10.
            Call("ConvertCijtoCj", 1, cont.cij, cj, allocation);
            Assert.Equal(new double[] { 10, 10 }, cj);
        }
    }
}
