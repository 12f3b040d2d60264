/*
 * Runs the two stages of the TalviVio program on Ins1. zenrevio assigns jobs to machines and
 * dates, and its X is turned into machine lists for PartialModel. PartialModel's schedule must
 * then pass Instance.Check and keep each job on its listed machine.
 */
using System;
using System.Collections.Generic;
using ILOG.CPLEX;
using Xunit;

namespace Tests
{
    public class TalviVioTests
    {
        [Fact]
        public void PartialModelSchedulesTheMachineListsOfTheTardinessModel()
        {
            using var directory = new WorkingDirectory();
            string path = Instance.Example(1);
            var instance = new Instance(path);

            var first = new TalviVio.zenrevio(path);
            Assert.Equal(Cplex.Status.Optimal, first.SolveModel());
            double[,,] result = first.GetXijVariables();
            double tardiness = 0;
            for (int j = 0; j < instance.Jobs; j++)
            {
                for (int i = 0; i < first.I; i++)
                {
                    for (int k = 0; k < first.K; k++)
                    {
                        if (result[i, j, k] > 0.5)
                        {
                            // Each chosen date must be reachable from the job's ready time.
                            Assert.True(instance.P[j] + instance.Ready[j] <= instance.DelDates[k]);
                            // The first model's objective is checked as plain tardiness, the
                            // delivery date past the due date, summed without penalty weights.
                            tardiness += Math.Max(0, instance.DelDates[k] - instance.Due[j]);
                        }
                    }
                }
            }
            Assert.Equal(tardiness, first.GetObjectiveValueofModel(), 4);
            first.EndModel();

            // The machine lists as Main builds them from the first model's X.
            List<int>[] Mi = instance.MachineLists(result);

            var partial = new TalviVio.PartialModel(path, Mi, 0);
            Assert.Equal(Cplex.Status.Optimal, partial.SolveModel());
            var place = instance.Check(partial.GetXijVariables(Mi), partial.GetCompletionTimes(), partial.GetObjectiveValueofModel());
            for (int j = 0; j < instance.Jobs; j++)
            {
                Assert.Contains(j, Mi[place[j].machine]);
            }
            partial.EndModel();
        }
    }
}
