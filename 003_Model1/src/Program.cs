/*
 * Solves sixteen instances in turn, read from the directories Instances/Ins1 to Ins16, with fixed
 * settings that give X branching priority and leave the optional-cut flags off. For each instance
 * it builds a Model1 and solves it. Depending on the status, it prints the nonzero X and Y values
 * and the completion times to the console, then appends a readable block to result1.txt and a
 * tab-separated row to result1excel.txt. EndModel runs after every instance, before the next model
 * is built.
 */
using System;
using ILOG.Concert;
using ILOG.CPLEX;

namespace Model1
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both writers stay open across all sixteen instances; the using declarations close
            // them when an exception ends the run, so the instances already solved are kept.
            using System.IO.StreamWriter file = new System.IO.StreamWriter("result1.txt");
            using System.IO.StreamWriter fileex = new System.IO.StreamWriter("result1excel.txt");




            // These values are logged in the header; xbranching and ybranching map to the
            // constructor's v4 and v5, which pick the branching priorities.
            bool valid1 = false;
            bool valid2 = false;
            bool valid3 = false;
            bool xbranching = true;
            bool ybranching = false;


            file.WriteLine("////////////////////////////////////////////");
            file.WriteLine("valid 1   :" + valid1.ToString());
            file.WriteLine("valid 2   :" + valid2.ToString());
            file.WriteLine("valid 3   :" + valid3.ToString());
            file.WriteLine("xbraching    :" + xbranching.ToString());
            file.WriteLine("ybraching    :" + ybranching.ToString());


            // i runs from 1 to 16 and names the instance directory.
            for (int i = 1; i <= 16; i++)
            {
                // Timing starts before construction, so file reading and model building count
                // toward the duration.
                DateTime started = DateTime.Now;
                Model1 m1 = new Model1("Instances/Ins" + i, valid1, valid2, valid3, xbranching, ybranching);

                Cplex.Status result = m1.SolveModel();
                // Only the Optimal branch prints variable values; Infeasible logs a short block,
                // and every other status, such as a stop at the time limit, takes the last branch.
                if (result == Cplex.Status.Optimal)
                {
                    Console.WriteLine(result.ToString());
                    double[, ,] Xij = m1.GetXijVariables();
                    // j walks vehicles and l walks jobs, matching the X index order of vehicle,
                    // job, batch.
                    for (int j = 0; j < m1.VehicleCount; j++)
                    {
                        for (int l = 0; l < m1.JobCount; l++)
                        {
                            for (int k = 0; k < m1.BatchCount; k++)
                            {
                                // Pruned X entries have upper bound 0, so they never print.
                                if (Xij[j, l, k] > 0)
                                {
                                    Console.WriteLine("X_" + j + "_" + l + "_" + k + ": " + Xij[j, l, k]);
                                }

                            }
                        }
                    }

                    // Cells with j >= l are 0 in the returned array, so only pairs with j < l can
                    // print.
                    double[,] Yjl = m1.GetYjlVariables();
                    for(int j=0;j<m1.JobCount;j++)
                    {
                        for(int l=0;l<m1.JobCount;l++)
                        {
                            if(Yjl[j,l]>0)
                            {
                                Console.WriteLine("Y_" + j + "_" + l + ": " + Yjl[j, l]);
                            }
                        }
                    }


                    double[] Ci = m1.GetCompletionTimes();
                    for(int j=0;j<m1.JobCount;j++)
                    {
                        Console.WriteLine("C_" + j + ":" + Ci[j]);
                    }

                    Console.WriteLine("obj: " + m1.GetObjectiveValueofModel());


                    DateTime ended = DateTime.Now;
                    // Ticks count 100-nanosecond units, so dividing by 10,000,000 gives seconds;
                    // 25,000,000 ticks print as 2.5.
                    double span = Convert.ToDouble(ended.Ticks - started.Ticks) / 10000000;
                    Console.WriteLine("duration: " + span);

                    Console.WriteLine("Ins" + i + "__ended _____NEXT RUN");
                    Console.WriteLine("______________________________________________");
                    file.WriteLine("Ins" + i + "__ended ");
                    file.WriteLine("optimal solution found");
                    file.WriteLine("duration: " + span);
                    file.WriteLine("bestinteger: "+m1.GetObjectiveValueofModel());
                    file.WriteLine("bestbound: " + m1.GetBestObj());
                    // The label joins job, vehicle and batch counts with no separator, then the
                    // instance number: 10 jobs, 2 vehicles and 3 batches for instance 4 give
                    // P1023_4; the columns are objective, best bound, gap in percent and seconds.
                    fileex.WriteLine("P"+m1.JobCount+m1.VehicleCount+m1.BatchCount+"_" + i + "\t" + m1.GetObjectiveValueofModel() + "\t" + m1.GetBestObj() + "\t" + m1.GetGap() * 100 + "\t" + span);
                    file.Write("P" + m1.JobCount + m1.VehicleCount + m1.BatchCount + "_" + i + "\t" + m1.GetObjectiveValueofModel() + "\t" + m1.GetBestObj() + "\t" + m1.GetGap() * 100 + "\t" + span);
                    file.WriteLine();
                    file.WriteLine("______________________________________________");
                }
                else if (result == Cplex.Status.Infeasible)
                {
                    Console.WriteLine("not feasible");
                    DateTime ended = DateTime.Now;
                    double span = Convert.ToDouble(ended.Ticks - started.Ticks) / 10000000;
                    Console.WriteLine("______________________________________________");
                    file.WriteLine("Ins" + i + "__ended ");
                    file.WriteLine("infeasible");
                    file.WriteLine("______________________________________________");
                }
                else
                {
                    Console.WriteLine("timelimit hit");
                    DateTime ended = DateTime.Now;
                    double span = Convert.ToDouble(ended.Ticks - started.Ticks) / 10000000;
                    Console.WriteLine("duration: " + span);

                    Console.WriteLine("Ins" + i + "__ended _____NEXT RUN");
                    Console.WriteLine("______________________________________________");
                    file.WriteLine("Ins" + i + "__ended ");
                    file.WriteLine("timelimit hit");
                    file.WriteLine("duration: " + span);
                    file.WriteLine("gap" + m1.GetGap());
                    file.WriteLine("bestinteger: " + m1.GetObjectiveValueofModel());
                    file.WriteLine("bestbound: " + m1.GetBestObj());

                    // Same row layout as the Optimal branch, so both files keep one row per solved
                    // instance whatever the status.
                    file.Write("P" + m1.JobCount + m1.VehicleCount + m1.BatchCount + "_" + i + "\t" + m1.GetObjectiveValueofModel() + "\t" + m1.GetBestObj() + "\t" + m1.GetGap() * 100 + "\t" + span);
                    fileex.WriteLine("P" + m1.JobCount + m1.VehicleCount + m1.BatchCount + "_" + i + "\t" + m1.GetObjectiveValueofModel() + "\t" + m1.GetBestObj() + "\t" + m1.GetGap() * 100 + "\t" + span);
                    file.WriteLine();
                    file.WriteLine("______________________________________________");
                }
                // Releases this instance's solver before the next one is built.
                m1.EndModel();
            }
            // Closing here flushes both files before the wait for a key below.
            file.Close();
            fileex.Close();
            // Keeps the console open until a key is pressed.
            Console.ReadKey();
        }
    }
}
