/*
 * Runs a two-stage solve over the instance folders Instances/Ins1 to Instances/Ins16 and logs
 * every run to three text files. For each instance, a zenrevio model is built from the folder and
 * solved with CPLEX, and its X values above 0.5 are grouped by first index into Mi. Mi and the
 * first stage's elapsed seconds are then handed to a PartialModel, whose solve status decides what
 * gets written. The three writers are shared by all runs and flushed at the end of each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace TalviVio
{
    class Program
    {
        static void Main(string[] args)
        {
            using StreamWriter resultfile = new StreamWriter(@"resultarne.txt");
            using StreamWriter resultexcelfile = new StreamWriter(@"resultarneexcel.txt");
            using StreamWriter resultexcelFIRSTPARTfile = new StreamWriter(@"resultarnefirstpartexcel.txt");
            // run selects the folder, so run 4 reads Instances/Ins4; every folder from Ins1 to
            // Ins16 must exist.
            for (int run = 1; run <= 16; run++)
            {
                bool valid1 = false;
                bool valid2 = false;
                bool valid3 = true;
                // Each run's block in resultarne.txt opens with this separator and the three flag
                // values as set just above.
                resultfile.WriteLine("////////////////////////////////////////////");
                resultfile.WriteLine("valid 1   :" + valid1);
                resultfile.WriteLine("valid 2   :" + valid2);
                resultfile.WriteLine("valid 3   :" + valid3);
                // start is taken before param.txt is read, so every elapsed time below includes
                // file reading and the first solve.
                DateTime start = DateTime.Now;
                string path;
                path = @"Instances/Ins" + run;
                using TextReader parametersdoc = new StreamReader(path + @"/param.txt");
                string line = "";
                // The first two lines of param.txt are skipped; the third onward give machines,
                // jobs, delivery dates and the vehicle capacity, in that order.
                line = parametersdoc.ReadLine();
                line = parametersdoc.ReadLine();
                line = parametersdoc.ReadLine();
                // int.Parse throws if param.txt has fewer lines or a non-numeric third line, which
                // ends the whole batch.
                int numberOfMachines = int.Parse(line);
                line = parametersdoc.ReadLine();
                int numberOfJobs = int.Parse(line);
                line = parametersdoc.ReadLine();
                int numberOfDeliveryDates = int.Parse(line);
                line = parametersdoc.ReadLine();
                double vehicleCapacity = double.Parse(line);
                zenrevio Zenrevio = new zenrevio(path);
                ILOG.CPLEX.Cplex.Status status = Zenrevio.SolveModel();
                // result is indexed [i, j, k] within Zenrevio.I, Zenrevio.J and Zenrevio.K, and
                // the loops below rely on those bounds.
                double[,,] result = Zenrevio.GetXijVariables();
                for (int i = 0; i < Zenrevio.I; i++)
                {
                    for (int j = 0; j < Zenrevio.J; j++)
                    {
                        for (int k = 0; k < Zenrevio.K; k++)
                        {
                            // Any strictly positive value is printed here, even a tiny one, unlike
                            // the 0.5 threshold used to build Mi.
                            if (result[i, j, k] > 0)
                            {
                                Console.WriteLine("X_" + i + "_" + j + "_" + k + ": " + result[i, j, k]);
                            }
                        }
                    }
                }
                DateTime endTIME = DateTime.Now;
                // A tick is 100 ns, so dividing by 10,000,000 gives seconds; for example,
                // 25,000,000 ticks become 2.5.
                double runingTime = Convert.ToDouble(endTIME.Ticks - start.Ticks) / 10000000;
                // The label joins the counts with no separator, so J=10, I=2, K=3 in run 4 gives
                // "P1023_4"; the gap is scaled by 100.
                resultexcelFIRSTPARTfile.WriteLine("P" + Zenrevio.J + Zenrevio.I + Zenrevio.K + "_" + run + "\t" + Zenrevio.GetObjectiveValueofModel() + "\t" + Zenrevio.GetBestObj() + "\t" + (Zenrevio.GetGap() * 100) + "\t" + runingTime);
                // The first model is ended before the second is built; after this point only
                // result, runingTime and the lines already written are used.
                Zenrevio.EndModel();
                // Sized by the machine count read from param.txt, while the loop below indexes by
                // Zenrevio.I; both counts must agree or Mi[i] goes out of range.
                List<int>[] Mi = new List<int>[numberOfMachines];
                for (int i = 0; i < numberOfMachines; i++)
                {
                    Mi[i] = new List<int>();

                }
                // Mi[i] collects every job index j that machine i held in the first solution in
                // any k. Only values above 0.5 count, so solver noise near zero adds no index.
                for (int i = 0; i < Zenrevio.I; i++)
                {
                    for (int j = 0; j < Zenrevio.J; j++)
                    {
                        for (int k = 0; k < Zenrevio.K; k++)
                        {
                            if (result[i, j, k] > 0.5)
                            {
                                Mi[i].Add(j);
                            }
                        }
                    }
                }
                // The second model gets the same instance folder, the per-machine job lists and
                // the first stage's elapsed seconds.
                PartialModel PartModel = new PartialModel(@"Instances/Ins" + run, Mi, runingTime);
                status = PartModel.SolveModel();
                // Only an Optimal status writes a row to resultarneexcel.txt, so runs with any
                // other status leave no line there.
                if (status == ILOG.CPLEX.Cplex.Status.Optimal)
                {
                    Console.WriteLine(status.ToString());
                    // Mi is passed back in, so the X and Y readers can see which machine and job
                    // combinations the partial model was built with.
                    double[,,] result2 = PartModel.GetXijVariables(Mi);
                    for (int i = 0; i < PartModel.I; i++)
                    {
                        for (int j = 0; j < PartModel.J; j++)
                        {
                            for (int k = 0; k < PartModel.K; k++)
                            {
                                if (result2[i, j, k] > 0)
                                {
                                    Console.WriteLine("X_" + i + "_" + j + "_" + k + ": " + result2[i, j, k]);
                                }
                            }

                        }
                    }
                    double[,] YjlResult = PartModel.GetYjlVariables(Mi);
                    for (int j = 0; j < PartModel.J; j++)
                    {
                        // Y is read as a square J by J array, so both j and l range over the job
                        // count.
                        for (int l = 0; l < PartModel.J; l++)
                        {
                            if (YjlResult[j, l] > 0)
                            {
                                Console.WriteLine("Y_" + j + "_" + l + ": " + YjlResult[j, l]);
                            }
                        }
                    }
                    double[] CjResult = PartModel.GetCompletionTimes();
                    for (int j = 0; j < PartModel.J; j++)
                    {
                        Console.WriteLine("C_" + j + ":" + CjResult[j]);
                    }
                    Console.WriteLine("obj: " + PartModel.GetObjectiveValueofModel());
                    DateTime endTIME2 = DateTime.Now;
                    // Measured from the same start as the first stage, so this total includes both
                    // solves.
                    double runingTime2 = Convert.ToDouble(endTIME2.Ticks - start.Ticks) / 10000000;
                    Console.WriteLine("duration: " + runingTime2);
                    Console.WriteLine("Ins" + run + "__ended _____NEXT RUN");
                    Console.WriteLine("______________________________________________");
                    resultfile.WriteLine("Ins" + run + "__ended ");
                    resultfile.WriteLine("optimal solution found");
                    resultfile.WriteLine("duration: " + runingTime2);
                    resultfile.WriteLine("bestinteger: " + PartModel.GetObjectiveValueofModel());
                    resultfile.WriteLine("bestbound: " + PartModel.GetBestObj());
                    resultfile.WriteLine("______________________________________________");
                    resultexcelfile.WriteLine("P" + PartModel.J + PartModel.I + PartModel.K + "_" + run + "\t" + PartModel.GetObjectiveValueofModel() + "\t" + PartModel.GetBestObj() + "\t" + (PartModel.GetGap() * 100) + "\t" + runingTime2);

                }
                else if (status == ILOG.CPLEX.Cplex.Status.Infeasible)
                {
                    // The infeasible block records neither a duration nor objective values.
                    Console.WriteLine("not feasible");
                    DateTime endTIME3 = DateTime.Now;
                    double runingTime3 = Convert.ToDouble(endTIME3.Ticks - start.Ticks) / 10000000;
                    Console.WriteLine("______________________________________________");
                    resultfile.WriteLine("Ins" + run + "__ended ");
                    resultfile.WriteLine("infeasible");
                    resultfile.WriteLine("______________________________________________");
                }
                else
                {
                    // Every status other than Optimal or Infeasible is reported as "timelimit
                    // hit", and its objective and bound are still read from PartModel.
                    Console.WriteLine("timelimit hit");
                    DateTime endTIME4 = DateTime.Now;
                    double runingTime4 = Convert.ToDouble(endTIME4.Ticks - start.Ticks) / 10000000;
                    Console.WriteLine("duration: " + runingTime4);
                    Console.WriteLine("Ins" + run + "__ended _____NEXT RUN");
                    Console.WriteLine("______________________________________________");
                    resultfile.WriteLine("Ins" + run + "__ended ");
                    resultfile.WriteLine("timelimit hit");
                    resultfile.WriteLine("duration: " + runingTime4);
                    resultfile.WriteLine("bestinteger: " + PartModel.GetObjectiveValueofModel());
                    resultfile.WriteLine("bestbound: " + PartModel.GetBestObj());
                    resultfile.WriteLine("______________________________________________");
                }
                // PartModel is ended after whichever branch ran, before the next instance builds
                // new models.
                PartModel.EndModel();
                // Flushing every run keeps the finished instances' lines on disk if a later
                // instance throws.
                resultfile.Flush();
                resultexcelfile.Flush();
                resultexcelFIRSTPARTfile.Flush();
            }
            // The first-part file is flushed every run and closed by its using declaration.
            resultfile.Close();
            // Both explicit closes come before the using declarations dispose the same writers as
            // Main returns.
            resultexcelfile.Close();
        }
    }
}
