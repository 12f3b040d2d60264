/*
 * Runs the model on the 16 instance folders Instances/Ins1 through Ins16 with one fixed set of
 * options and logs the results. For each folder it builds a Model2 and solves it. At optimality it
 * prints the nonzero X and Y values and the completion times to the console. Whenever a solution
 * exists, it writes a readable block to result2.txt and a tab-separated row to result2excel.txt.
 * Each model is ended before the next one is built.
 */
using System;
using System.IO;
using ILOG.Concert;
using ILOG.CPLEX;

namespace Model2
{
    class Program
    {
        static void Main(string[] args)
        {

            // Both result files are overwritten on every run, and closed when an exception ends it.
            using StreamWriter sw = new StreamWriter(@"result2.txt");
            using StreamWriter sw2 = new StreamWriter(@"result2excel.txt");
           
         
            // These switches go straight to the Model2 constructor: valid inequality families 1
            // and 3 are on, and family 2 and both branching priority options are off. They are
            // also echoed at the top of result2.txt.
            bool valid1 = true;
            bool valid2 = false;
            bool valid3 = true;
            bool xbranching = false;
            bool ybranching = false;

            sw.WriteLine("////////////////////////////////////////////");
            sw.WriteLine("valid 1   :" + valid1);
            sw.WriteLine("valid 2   :" + valid2);
            sw.WriteLine("valid 3   :" + valid3);
            sw.WriteLine("xbraching    :" + xbranching);
            sw.WriteLine("ybraching    :" + ybranching);

            for (int i = 1; i <= 16; i++)
            {
                // Timing starts before construction, so the duration covers reading files,
                // building the model and exporting the LP file, not only the solve.
                DateTime StartTime = DateTime.Now;
                Model2 model2 = new Model2(@"Instances/Ins" + i, valid1, valid2, valid3, xbranching, ybranching);


                Cplex.Status status = model2.SolveModel();

                if (status == Cplex.Status.Optimal)
                {
                    Console.WriteLine(status.ToString());
                    double[, ,] X = model2.GetXijVariables();

                    for (int i1 = 0; i1 < model2.I; i1++)
                    {
                        for (int j1 = 0; j1 < model2.J; j1++)
                        {
                            for (int k1 = 0; k1 < model2.K; k1++)
                            {
                                // Only positive entries are printed, so any value above zero shows
                                // up, including a small fractional one left by the solver.
                                if (X[i1, j1, k1] > 0)
                                {

                                    Console.WriteLine("X_" + i1 + "_" + j1 + "_" + k1 + ": " + X[i1, j1, k1]);
                                }
                            }
                        }
                    }

                    double[, ,] Y = model2.GetYjlVariables();
                    for (int j1 = 0; j1 < model2.J; j1++)
                    {
                        for (int i1 = 0; i1 < model2.I; i1++)
                        {
                            
                            // j2 starts at 1 because no arc ends at dummy 0; entries that
                            // GetYjlVariables never fills are 0 and fail the test.
                            for (int j2 = 1; j2 < model2.J; j2++)
                                if (Y[j1, j2, i1] > 0)
                                {
                                    Console.WriteLine("Y_" + j1 + "_" + j2 + "_" + i1 + ": " + Y[j1, j2, i1]);
                                }
                        }
                    }

                    double[] comp = model2.GetCompletionTimes();

                    for (int i1 = 1; i1 < model2.J - 1; i1++)
                    {

                        Console.WriteLine("C_" + i1 + ":" + comp[i1]);
                    }

                    Console.WriteLine("obj: " + model2.GetObjectiveValueofModel());
                    DateTime enddate = DateTime.Now;

                    // DateTime ticks are 100 nanoseconds, so dividing by 10,000,000 gives seconds;
                    // for example, 35,000,000 ticks is 3.5.
                    double duration = Convert.ToDouble(enddate.Ticks - StartTime.Ticks) / 10000000;
                    Console.WriteLine("duration: " + duration);

                    Console.WriteLine("Ins" + i + "__ended _____NEXT RUN");

                    Console.WriteLine("______________________________________________");

                    sw.WriteLine("Ins" + i + "__ended ");
                    sw.WriteLine("optimal solution found");
                    sw.WriteLine("duration: " + duration);
                    sw.WriteLine("bestinteger: " + model2.GetObjectiveValueofModel());
                    sw.WriteLine("bestbound: " + model2.GetBestObj());
                    sw.WriteLine("______________________________________________");
                    sw2.WriteLine("P" + model2.J + "" + model2.I + "" + model2.K + "_" + i + "\t" + model2.GetObjectiveValueofModel() + "\t" + model2.GetBestObj() + "\t" + model2.GetGap() * 100 + "\t" + duration);
                }
                else
                    if (status == Cplex.Status.Feasible)
                    {
                        // Feasible means an incumbent exists without proof of optimality, so the
                        // bound and gap are logged alongside it.
                        Console.WriteLine("timelimit hit");

                        DateTime enddate = DateTime.Now;

                        double duration = Convert.ToDouble(enddate.Ticks - StartTime.Ticks) / 10000000;
                        Console.WriteLine("duration: " + duration);

                        Console.WriteLine("Ins" + i + "__ended _____NEXT RUN");

                        Console.WriteLine("______________________________________________");
                        if (status == Cplex.Status.Feasible)
                        {
                            Console.WriteLine("timelimit hit");

                            Console.WriteLine("duration: " + duration);

                            Console.WriteLine("Ins" + i + "__ended _____NEXT RUN");

                            Console.WriteLine("______________________________________________");

                            sw.WriteLine("Ins" + i + "__ended ");
                            sw.WriteLine("timelimit hit");
                            sw.WriteLine("duration: " + duration);
                            sw.WriteLine("gap" + model2.GetGap());
                            sw.WriteLine("bestinteger: " + model2.GetObjectiveValueofModel());
                            sw.WriteLine("bestbound: " + model2.GetBestObj());
                            sw.WriteLine("______________________________________________");
                            sw2.WriteLine("P" + model2.J + "" + model2.I + "" + model2.K + "_" + i + "\t" + model2.GetObjectiveValueofModel() + "\t" + model2.GetBestObj() + "\t" + model2.GetGap() * 100 + "\t" + duration);
                           
                        }
                    }
                    else
                    {
                        // Any other status, such as infeasible or no incumbent by the limit,
                        // writes only a short entry to result2.txt and adds no row to
                        // result2excel.txt.
                        Console.WriteLine("not solution found");
                        DateTime enddate = DateTime.Now;
                        double duration = Convert.ToDouble(enddate.Ticks - StartTime.Ticks) / 10000000;
                      
                        Console.WriteLine("______________________________________________");
                        sw.WriteLine("Ins" + i + "__ended ");

                        sw.WriteLine("no solution found");

                        sw.WriteLine("______________________________________________");
                    }
                // Releases the CPLEX object before the next instance builds a new one.
                model2.EndModel();
            }
            sw.Close();
            sw2.Close();
        }
    }
}
