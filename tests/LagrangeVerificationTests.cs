/*
 * Tests the Lagrange verification program on two fronts. The heuristic's machine lists feed
 * Model1, which must solve Ins6 to optimality with a schedule that passes Instance.Check and keeps
 * each job on a machine whose list holds it. The heuristic itself is also traced on a four-job
 * example.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ILOG.CPLEX;
using Xunit;
using Job = Model1LagrangeVerification.Job;

namespace Tests
{
    public class LagrangeVerificationTests
    {
        [Fact]
        public void Model1KeepsTheMachineListsOfTheHeuristic()
        {
            using var directory = new WorkingDirectory();
            string path = Instance.Example(6);
            var instance = new Instance(path);

            Job[] heuristic = new Job().heuristic(path);
            // The lists as Main builds them.
            List<int>[] jobs = new List<int>[instance.Machines];
            for (int i = 0; i < instance.Machines; i++)
            {
                // Job names are the job indices as text, so parsing them gives the index into the
                // instance arrays.
                jobs[i] = heuristic.Where(job => job.assignment == i).Select(job => int.Parse(job.jobname)).ToList();
            }
            // Every job index must appear in exactly one list.
            Assert.Equal(Enumerable.Range(0, instance.Jobs), jobs.SelectMany(list => list).OrderBy(j => j));

            var model = new Model1LagrangeVerification.Model1(path, jobs, true);
            Assert.Equal(Cplex.Status.Optimal, model.SolveModel());
            var place = instance.Check(model.GetXijVariables(jobs), model.GetCompletionTimes(), model.GetObjectiveValueofModel());
            for (int j = 0; j < instance.Jobs; j++)
            {
                Assert.Contains(j, jobs[place[j].machine]);
            }
            model.EndModel();
        }

        [Fact]
        public void HeuristicSortsByDescendingReadyTimeAndFillsTheLeastLoadedMachine()
        {
            using var directory = new WorkingDirectory();
            // The heuristic is given only these three files; param.txt sets 2 machines and 4 jobs
            // at positions 2 and 3.
            File.WriteAllLines("param.txt", new[] { "40", "10", "2", "4", "2", "10" });
            // Ready times 20, 15, 10 and 5 put the jobs in the order 1, 3, 2, 0.
            File.WriteAllLines("readytime.txt", new[] { "5", "20", "10", "15" });
            File.WriteAllLines("ProcessingTime.txt", new[] { "10", "3", "4", "6" });

            Job[] jobs = new Job().heuristic(directory.Path);

            // Loads: job 1 to machine 0 (3), job 3 to the empty machine 1 (6), job 2 to machine 0
            // (7), job 0 to machine 1 (16).
            Assert.Equal(new[] { "1", "3", "2", "0" }, jobs.Select(job => job.jobname));
            Assert.Equal(new[] { 0, 1, 0, 1 }, jobs.Select(job => job.assignment));
        }
    }
}
