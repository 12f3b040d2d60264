/*
 * Runs the model on instances Ins1 to Ins16. For each instance it reads the group and job counts,
 * builds a starting split with Job.heuristic, solves Model1 with the CreateValid3 rows on and
 * reports the outcome. Values go to the console, a text block goes to resultlagverification.txt,
 * and, except for infeasible instances, a tab-separated row goes to lagverificationexcel.txt. The
 * CPLEX model is ended before the next instance, while both output files stay open for the whole
 * run.
 */
using System;
using System.Collections.Generic;
using ILOG.CPLEX;

namespace Model1LagrangeVerification
{
    class Program
    {


        static void Main(string[] args)
        {
            using System.IO.StreamWriter outputText = new System.IO.StreamWriter(@"resultlagverification.txt");
            using System.IO.StreamWriter excel = new System.IO.StreamWriter(@"lagverificationexcel.txt");
            for (int w = 1; w <= 16; w++)
            {
                // Timing starts before any file is read, so the duration covers the heuristic and
                // the model building as well as the solve.
                DateTime first = DateTime.Now;
                string path = @"Instances/Ins" + w;



                using System.IO.TextReader tr = new System.IO.StreamReader(path + "/param.txt");
                string line = "";
                // This uses the same positional layout of param.txt as Job.heuristic and Model1:
                // lines three to six hold the group count, the job count, K and V.
                line = tr.ReadLine();
                line = tr.ReadLine();
                line = tr.ReadLine();
                int NC = int.Parse(line);
                line = tr.ReadLine();
                int N = int.Parse(line);
                line = tr.ReadLine();
                int K = int.Parse(line);
                line = tr.ReadLine();
                double V = double.Parse(line);


                Job jobheur = new Job();
                Job[] jobsheur = jobheur.heuristic(path);
                // jobs[g] will hold the original indices of the jobs the heuristic placed in group
                // g.
                List<int>[] jobs = new List<int>[NC];
                for (int i = 0; i < NC; i++)
                {
                    jobs[i] = new List<int>();
                }
                // jobsheur is sorted by ready time, so position i is not job i. jobname carries
                // the original index, which matches the line order Model1 reads. The inner scan
                // adds each job only to the group equal to its assignment.
                for (int i = 0; i < N; i++)
                {
                    for (int j = 0; j < NC; j++)
                    {
                        if (j == jobsheur[i].assignment)
                        {
                            jobs[j].Add(Convert.ToInt32(jobsheur[i].jobname));
                        }
                    }
                }


                // true turns on the CreateValid3 rows.
                Model1 model1 = new Model1(@"Instances/Ins" + w, jobs,true);
                Cplex.Status status = model1.SolveModel();

                if (status == Cplex.Status.Optimal)
                {
                    Console.WriteLine(status.ToString());
                    // Entries for groups that do not list a job come back as 0, so they are
                    // skipped by the check below.
                    double[,,] X = model1.GetXijVariables(jobs);
                    for (int i = 0; i < model1.I; i++)
                    {
                        for (int j = 0; j < model1.J; j++)
                        {
                            for (int k = 0; k < model1.K; k++)
                            {
                                if (X[i, j, k] > 0)
                                    Console.WriteLine("X_" + i + "_" + j + "_" + k + ": " + X[i, j, k]);
                            }
                        }
                    }

                    double[,] Y = model1.GetYjlVariables(jobs);

                    for (int i = 0; i < model1.J; i++)
                    {
                        for (int j = 0; j < model1.J; j++)
                        {
                            if (Y[i, j] > 0)
                                Console.WriteLine("Y_" + i + "_" + j + ": " + Y[i, j]);
                        }
                    }
                    double[] C = model1.GetCompletionTimes();
                    for (int i = 0; i < model1.J; i++)
                    {
                        Console.WriteLine("C_" + i + ":" + C[i]);

                    }



                    Console.WriteLine("obj: "+ model1.GetObjectiveValueofModel());


                    DateTime second = DateTime.Now;
                    // DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds; for
                    // example, 25,000,000 ticks give 2.5.
                    double duration = Convert.ToDouble(second.Ticks - first.Ticks) / 10000000;
                    Console.WriteLine("duration: " + duration);

                    Console.WriteLine("Ins" + w + "__ended _____NEXT RUN");
                    Console.WriteLine("______________________________________________");

                    outputText.WriteLine("Ins" + w + "__ended ");

                    outputText.WriteLine("optimal solution found");
                    outputText.WriteLine("duration: " + duration);
                    outputText.WriteLine("bestinteger: " + model1.GetObjectiveValueofModel());
                    outputText.WriteLine("bestbound: " + model1.GetBestObj());
                    outputText.WriteLine("______________________________________________");

                    excel.WriteLine("P" + model1.J + model1.I + model1.K + "_" + w+"\t" + model1.GetObjectiveValueofModel() + "\t" + model1.GetBestObj()
                          + "\t" + model1.GetGap()*100 + "\t" + duration);

                }

                else
                {
                    // The infeasible case writes no duration and no row to
                    // lagverificationexcel.txt.
                    if (status == Cplex.Status.Infeasible)
                    {
                        Console.WriteLine("not feasible");
                        DateTime second = DateTime.Now;
                        double duration = Convert.ToDouble(second.Ticks - first.Ticks) / 10000000;

                        Console.WriteLine("______________________________________________");

                        outputText.WriteLine("Ins" + w + "__ended ");

                        outputText.WriteLine("infeasible");
                        outputText.WriteLine("______________________________________________");

                    }


                    else
                    {
                        // Every status other than Optimal and Infeasible is reported as a
                        // time-limit stop.
                        Console.WriteLine("timelimit hit");
                        DateTime second = DateTime.Now;
                        double duration = Convert.ToDouble(second.Ticks - first.Ticks) / 10000000;
                        Console.WriteLine("duration: " + duration);

                        Console.WriteLine("Ins" + w + "__ended _____NEXT RUN");
                        Console.WriteLine("______________________________________________");

                        outputText.WriteLine("Ins" + w + "__ended ");
                        outputText.WriteLine("timelimit hit");

                        outputText.WriteLine("duration: " + duration);
                        outputText.WriteLine("bestinteger: " + model1.GetObjectiveValueofModel());
                        outputText.WriteLine("bestbound: " + model1.GetBestObj());
                        outputText.WriteLine("______________________________________________");

                        excel.WriteLine("P" + model1.J + model1.I + model1.K + "_" + w + "\t" + model1.GetObjectiveValueofModel() + "\t" + model1.GetBestObj()
                          + "\t" + model1.GetGap()*100 + "\t" + duration);


                    }

                }
                // Frees this instance's CPLEX resources before the next Model1 is built.
                model1.EndModel();
                // Flushing after each instance keeps earlier rows if a later instance fails.
                // outputText is written out on Close, or by its using declaration if one fails.
                excel.Flush();
            }
            excel.Close();
            outputText.Close();
            // Waits for a key press so the console window stays open.
            Console.ReadKey();
        }
    }
}
