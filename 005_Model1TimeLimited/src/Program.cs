/*
 * Runs two solves on each instance folder Ins1 to Ins16. The full TimeLimited model runs first. A
 * PartialModel then keeps each job on the processor the first solve picked and searches again
 * within what remains of the hour. Text summaries go to resulttimelimit.txt, and tab-separated
 * rows for each stage go to two other files. Each solver is ended only after all its values have
 * been read.
 */
namespace Model1TimeLimited
{
    using ILOG.CPLEX;
    using System;
    using System.Collections.Generic;
    using System.IO;

    internal class Program
    {
        private static void Main(string[] args)
        {
            using StreamWriter resultexcelFIRSTPARTfile = new StreamWriter(@"resulttimelimitedfirstpartexcel.txt");
            using StreamWriter resultexcelfile = new StreamWriter(@"resulttimelimitedexcel.txt");
            using StreamWriter resultfile = new StreamWriter(@"resulttimelimit.txt");

            for (int instancenumber = 1; instancenumber <= 16; instancenumber++)
            {
                // Start time for the whole instance; every duration below is measured from it.
                DateTime now = System.DateTime.Now;
                string path = @"Instances/Ins" + instancenumber;

                using TextReader reader = new StreamReader(path + "/param.txt");
                string line = "";
                line = reader.ReadLine();
                line = reader.ReadLine();
                line = reader.ReadLine();
                int I = int.Parse(line);
                line = reader.ReadLine();
                int J = int.Parse(line);
                line = reader.ReadLine();
                int K = int.Parse(line);
                line = reader.ReadLine();
                double V = double.Parse(line);

                // Full model over all processors and batches, capped at 3600 s.
                TimeLimited timelimited = new TimeLimited(@"Instances/Ins" + instancenumber);
                Cplex.Status status = timelimited.SolveModel();
                if (status != Cplex.Status.Optimal && status != Cplex.Status.Feasible)
                {
                    // The full model has no incumbent, so there are no job lists to restrict to.
                    Console.WriteLine(status.ToString());
                    resultfile.WriteLine("Ins" + instancenumber + "__ended ");
                    resultfile.WriteLine("full model: " + status.ToString());
                    resultfile.WriteLine("______________________________________________");
                    timelimited.EndModel();
                    continue;
                }
                double[,,] result = timelimited.GetXijVariables();

                for (int i = 0; i < timelimited.I; i++)
                {
                    for (int j = 0; j < timelimited.J; j++)
                    {
                        for (int k = 0; k < timelimited.K; k++)
                        {
                            // Only values above 0.1 are printed, listing the placements the solver
                            // chose.
                            if (result[i, j, k] > 0.1)
                            {
                                Console.WriteLine("X_" + i + "_" + j + "_" + k + ": " + result[i, j, k]);
                            }
                        }
                    }
                }
               
                DateTime finish = System.DateTime.Now;
                // Ticks count 100 ns units, so dividing by 10^7 gives seconds: 1,200,000,000 ticks
                // is 120 s.
                double duration = Convert.ToDouble(finish.Ticks - now.Ticks) / 10000000.0;
                resultexcelFIRSTPARTfile.WriteLine("P" + timelimited.J + timelimited.I + timelimited.K + "_" + instancenumber + "\t" + timelimited.GetObjectiveValueofModel() + "\t" + timelimited.GetBestObj() +  "\t" +  timelimited.GetGap() * 100 +  "\t"  + duration);
                // Every solver getter is called before this; afterwards only the plain fields I, J
                // and K are read.
                timelimited.EndModel();


                // jobs is indexed by processor; the loop variable j here counts processors, not
                // jobs.
                List<int>[] jobs = new List<int>[I];
                for (int j = 0; j < I; j++)
                {
                    jobs[j] = new List<int>();
                }
                for (int i = 0; i < timelimited.I; i++)
                {
                    for (int j = 0; j < timelimited.J; j++)
                    {
                        for (int k = 0; k < timelimited.K; k++)
                        {
                            // Solver noise near zero must not add a job to a processor.
                            if (result[i, j, k] > 0.5)
                            {
                                jobs[i].Add(j);
                            }
                        }
                    }
                }


                // Passing duration leaves this stage 3600 s minus the first stage's time; true
                // adds the valid3 rows.
                PartialModel partialmodel = new PartialModel(@"Instances/Ins" + instancenumber, jobs, duration,true);
                status = partialmodel.SolveModel();

                if (status == Cplex.Status.Optimal)
                {
                    Console.WriteLine(status.ToString());
                    Console.WriteLine("obj: " + partialmodel.GetObjectiveValueofModel());

                    DateTime finishfirst = System.DateTime.Now;
                    // Measured from the instance start, so it covers both solves and both model
                    // builds.
                    double firstduration = Convert.ToDouble(finishfirst.Ticks - now.Ticks) / 10000000.0;
                    Console.WriteLine("duration: " + firstduration);

                    Console.WriteLine("Ins" + instancenumber + "__ended _____NEXT RUN");
                    Console.WriteLine("______________________________________________");

                    resultfile.WriteLine("Ins" + instancenumber + "__ended ");
                    resultfile.WriteLine("optimal solution found");
                    resultfile.WriteLine("duration: " + firstduration);
                    resultfile.WriteLine("bestinteger: " + partialmodel.GetObjectiveValueofModel());
                    resultfile.WriteLine("bestbound: " + partialmodel.GetBestObj());
                    resultfile.WriteLine("______________________________________________");

                    resultexcelfile.WriteLine("P" + partialmodel.J + partialmodel.I + partialmodel.K + "_" + instancenumber + "\t" + partialmodel.GetObjectiveValueofModel() + "\t" + partialmodel.GetBestObj() +  "\t" + partialmodel.GetGap() * 100 +  "\t" + firstduration);

                }


                else if (status == Cplex.Status.Infeasible)
                {

                    // Only the text log is written; no row goes to the tab-separated file.
                    Console.WriteLine("not feasible");
                    DateTime finishfirst = System.DateTime.Now;
                    double firstduration = Convert.ToDouble(finishfirst.Ticks - now.Ticks) / 10000000.0;

                    Console.WriteLine("______________________________________________");

                    resultfile.WriteLine("Ins" + instancenumber + "__ended ");
                    resultfile.WriteLine("infeasible");
                    resultfile.WriteLine("______________________________________________");

                }

                else
                {
                    // Every status other than Optimal or Infeasible lands here and is logged as a
                    // time-limit stop.
                    Console.WriteLine("timelimit hit");

                    DateTime finishfirst = System.DateTime.Now;
                    double firstduration = Convert.ToDouble(finishfirst.Ticks - now.Ticks) / 10000000.0;
                    Console.WriteLine("duration: " + firstduration);

                    Console.WriteLine("Ins" + instancenumber + "__ended _____NEXT RUN");
                    Console.WriteLine("______________________________________________");

                    resultfile.WriteLine("Ins" + instancenumber + "__ended ");
                    resultfile.WriteLine("timelimit hit");
                    resultfile.WriteLine("duration: " + firstduration);
                    resultfile.WriteLine("gap" + partialmodel.GetGap());
                    resultfile.WriteLine("bestinteger: " + partialmodel.GetObjectiveValueofModel());
                    resultfile.WriteLine("bestbound: " + partialmodel.GetBestObj());

                    resultfile.WriteLine("______________________________________________");

                    resultexcelfile.WriteLine("P" + partialmodel.J + partialmodel.I + partialmodel.K + "_" + instancenumber + "\t" + partialmodel.GetObjectiveValueofModel() + "\t" + partialmodel.GetBestObj() + "\t" + partialmodel.GetGap() * 100 +  "\t"   + firstduration);

                }
                // Flushed per instance so finished rows reach disk even if a later instance fails.
                resultexcelFIRSTPARTfile.Flush();
                resultexcelfile.Flush();
                partialmodel.EndModel();

            }
            resultexcelFIRSTPARTfile.Close();
            resultexcelfile.Close();
            resultfile.Close();
            // Waits for a key before the console closes.
            Console.ReadKey();
        }
   
       
     
    }
}
