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
            Assert.True(instance.P[2] + instance.Ready[2] > instance.DelDates[0]);

            // The flags Main sets.
            var model = new Model1.Model1(path, false, false, false, true, false);
            Assert.Equal(Cplex.Status.Optimal, model.SolveModel());
            var place = instance.Check(model.GetXijVariables(), model.GetCompletionTimes(), model.GetObjectiveValueofModel());
            for (int j = 0; j < instance.Jobs; j++)
            {
                Assert.True(instance.P[j] + instance.Ready[j] <= instance.DelDates[place[j].date]);
            }
            model.EndModel();
        }
    }
}
