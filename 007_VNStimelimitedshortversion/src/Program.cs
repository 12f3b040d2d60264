/*
 * Runs a time-limited variable neighborhood search that orders jobs on machines for one problem
 * instance, using CPLEX models to score each candidate. Main reads the instance files, solves the
 * TimeLimited model for a starting assignment, and turns its completion times into per-machine job
 * orders. It then loops: a neighborhood method changes a local copy of the orders, UpdateCj and
 * ConvertCjtoCij recompute completion times, and ApplyGapAndGapImprovement solves the GAP model
 * and then one GapImprovement model per machine. Neighborhoods 1 to 5 are tried in order, each
 * only after the previous one fails to lower the best objective, and an improvement sends the next
 * round back to neighborhood 1. Committed and local copies of the allocation, Cij, cj and Xijk are
 * kept in step by element-wise copying, because the helpers change the arrays they are given; the
 * search stops after 3600 seconds or 500 rounds in which all five neighborhoods failed.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VNS_timelimited_shortversion
{
    class Program
    {
        /// <summary>
        /// Reads each instance from Instances/Ins&lt;n&gt;, gets a starting solution from the
        /// TimeLimited model, improves it by variable neighborhood search under a one-hour budget
        /// counted from the instance's start, and writes the best objective and per-neighborhood
        /// statistics. All four writers are opened once before the instance loop and shared by
        /// every instance.
        /// </summary>
        static void Main(string[] args)
        {
            using StreamWriter logwriter = new StreamWriter(@"VNSlog.txt");
            using StreamWriter iterationwriter = new StreamWriter(@"VNSiteration.txt");
            using StreamWriter resultwriter = new StreamWriter(@"VNSresult.txt");
            using StreamWriter statswriter = new StreamWriter(@"VNSstats.txt");
            // Fixed seed 1, so every run makes the same sequence of random draws; neighborhood
            // moves repeat whenever the solver returns the same results.
            Random rnd = new Random(1);
            // Bounds 9..9 run exactly one instance; widening them runs several in turn, each with
            // its own start time and its own 3600-second budget.
            for (int insCount = 9; insCount <= 9; insCount++)
            {
                // Start of this instance's clock. Every timediff below is seconds since this
                // moment, so the first TimeLimited solve counts against the budget too.
                DateTime start = DateTime.Now;

                // For insCount 9 this is Instances/Ins9, relative to the working directory.
                String dataPath = @"Instances/Ins" + insCount;

                // param.txt holds one value per line, in this order: deltaS, maxp, I (machines), J
                // (jobs), K (delivery dates) and V. A missing line makes the parse throw.
                TextReader TRD = new StreamReader(dataPath + @"/param.txt");
                String line = "";
                line = TRD.ReadLine();
                double deltaS = double.Parse(line);
                line = TRD.ReadLine();
                double maxp = double.Parse(line);

                line = TRD.ReadLine();
                int I = int.Parse(line);
                line = TRD.ReadLine();
                int J = int.Parse(line);
                line = TRD.ReadLine();
                int K = int.Parse(line);
                line = TRD.ReadLine();
                double V = double.Parse(line);
                // One entry per delivery index k, filled from DelDates.txt one value per line;
                // with fewer than K lines ReadLine returns null and double.Parse throws.
                double[] deltaK = new double[K];

                TRD.Close();
                TRD = new StreamReader(dataPath + @"/DelDates.txt");
                for (int k = 0; k < K; k++)
                {
                    line = TRD.ReadLine();
                    deltaK[k] = double.Parse(line);
                }
                TRD.Close();
                // Placeholder only; it is replaced by the result of the first
                // ApplyGapAndGapImprovement call before any field is read.
                Container cont = new Container();

                Job jobdata = new Job();
                // Two separate calls build two job arrays from the same files. The first feeds
                // every model and neighborhood; the second is read only for each job's
                // tardypenalty just below.
                Job[] initialjobsdata = jobdata.jobarraycreation(J, dataPath);
                Job[] currentbestjobsdata = jobdata.jobarraycreation(J, dataPath);
                // tardinessjobbased[j] is the weight that CalculateTardinessForEachMachine
                // multiplies job j's lateness by.
                double[] tardinessjobbased = new double[J];
                for (int j = 0; j < J; j++)
                {
                    tardinessjobbased[j] = currentbestjobsdata[j].tardypenalty;
                }

                // Filled by ApplyGapAndGapImprovement whenever one of its stages records
                // completion times; Main only passes it along.
                double[] bestcompletiontimes = new double[J];
                // bestallocation, machineallocation and localmachineallocation each hold one list
                // per machine of job indices in processing order: the best found, the committed
                // current solution, and the working copy a neighborhood changes.
                List<int>[] bestallocation = new List<int>[I];
                for (int a = 0; a < I; a++)
                {
                    bestallocation[a] = new List<int>();
                }
                List<int>[] machineallocation = new List<int>[I];
                for (int a = 0; a < I; a++)
                {
                    machineallocation[a] = new List<int>();
                }
                List<int>[] localmachineallocation = new List<int>[I];
                for (int a = 0; a < I; a++)
                {
                    localmachineallocation[a] = new List<int>();
                }
                // Cij[i, j] holds job j's completion time in the row of the machine it is on and 0
                // in every other row; cj holds the same times indexed by job only. The local
                // versions belong to the trial solution.
                double[,] Cij = new double[I, J];
                double[,] localCij = new double[I, J];
                double[] cj = new double[J];
                double[] localcj = new double[J];
                // Counts rounds in which all five neighborhoods failed. It is never reset after an
                // improvement, so the 500 limit is a total over the run, not a streak.
                int noimprovement = 0;
                // Each NxCount counts how often neighborhood x ran and NxImprove how often
                // ApplyGapAndGapImprovement then reported a lower objective; both go to the
                // statistics file at the end.
                int N1count = 0;
                int N1improve = 0;
                int N2count = 0;
                int N2improve = 0;
                int N3count = 0;
                int N3improve = 0;
                int N4count = 0;
                int N4improve = 0;
                int N5count = 0;
                int N5improve = 0;
                int VNSiterations = 0;

                // The starting solution comes from the TimeLimited model over all jobs; its Xijk
                // values, completion times and objective seed the search.
                TimeLimited model = new TimeLimited(initialjobsdata, deltaS, maxp, I, J, K, V, deltaK);
                Cplex.Status solutionstatu = model.SolveModel();
                logwriter.WriteLine("solving problem" + "\t" + "P" + model.J + model.I + model.K + "_" + insCount + "\t");
                logwriter.Flush();
                // resultXijk is the Xijk of the committed solution and bestresultXijk the one
                // handed to the neighborhoods and refreshed after each trial; both start from the
                // model's values.
                double[,,] resultXijk = model.GetXijVariables();
                double[,,] bestresultXijk = model.GetXijVariables();
                double[] resultcj = model.GetCompletionTimes();
                // Builds each machine's job order by ascending completion time. It overwrites
                // every entry of resultcj with positive infinity, which is why the completion
                // times are fetched from the model again before Cij is filled.
                Getsequencefromcompletiontimes(resultcj, I, K, J, resultXijk, machineallocation);
                // Starting from positive infinity, any finite model objective is taken as the
                // first best, and the committed order is copied into bestallocation list by list
                // rather than by sharing the lists.
                double bestobjective = double.PositiveInfinity;
                double obj = model.GetObjectiveValueofModel();
                if (obj < bestobjective)
                {
                    bestobjective = obj;
                    for (int a = 0; a < I; a++)
                    {
                        bestallocation[a].Clear();
                        for (int b = 0; b < machineallocation[a].Count; b++)
                        {
                            bestallocation[a].Add(machineallocation[a][b]);
                        }
                    }
                }
                // Places each job's completion time in the row of every machine whose Xijk entry
                // exceeds 0.5 for some k; the other rows stay 0, which is the layout
                // ConvertCijtoCj and ConvertCjtoCij work with.
                double[] completiontimesforlineup = model.GetCompletionTimes();
                for (int i = 0; i < model.I; i++)
                {
                    for (int j = 0; j < model.J; j++)
                    {
                        for (int k = 0; k < model.K; k++)
                        {
                            if (resultXijk[i, j, k] > 0.5)
                            {
                                Cij[i, j] = completiontimesforlineup[j];
                            }
                        }
                    }
                }
                var timeelapsed = DateTime.Now;
                // DateTime ticks are 100-nanosecond units, so dividing the tick difference by
                // 10,000,000 gives seconds; 25,000,000 ticks is 2.5 s.
                double timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                // The TimeLimited model is released before any GAP model is built.
                model.EndModel();
                timeelapsed = DateTime.Now;
                timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                // Time used so far comes out of the 3600-second budget; for example, 600 s elapsed
                // leaves 3000 s for the first GAP pass.
                double remaintime = 3600.0 - timediff;
                // First GAP pass on the committed solution itself. When its second stage succeeds
                // it reorders machineallocation and rewrites Cij in place, and it fills
                // bestallocation in place when it beats the TimeLimited objective.
                cont = ApplyGapAndGapImprovement(I, J, K, initialjobsdata, machineallocation, Cij, deltaK, deltaS, V, bestobjective, bestallocation, bestcompletiontimes, logwriter, remaintime);
                timeelapsed = DateTime.Now;
                timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;

                iterationwriter.Flush();
                resultwriter.Flush();
                // Only the first stage's feasibility is checked here. cont.cij is the second stage's
                // completion times, or the ones passed in if that stage failed.
                if (cont.gapfeasbility)
                {
                    // On success the committed Xijk follows the GAP result: resultXijk takes the
                    // returned array and bestresultXijk gets its values copied in, so the two
                    // start equal.
                    resultXijk = cont.Xijk;
                    Cij = cont.cij;
                    for (int i = 0; i < I; i++)
                    {
                        for (int j = 0; j < J; j++)
                        {
                            for (int k = 0; k < K; k++)
                            {
                                bestresultXijk[i, j, k] = cont.Xijk[i, j, k];
                            }
                        }
                    }
                    // cont.bestobj is the incoming best or a lower value found by one of the two
                    // stages; cont.bestallocation is the same list array that was passed in,
                    // already updated in place.
                    bestobjective = cont.bestobj;
                    bestallocation = cont.bestallocation;
                }
                // cj is rebuilt from Cij whichever branch ran, reading each job from the row of
                // the machine that now holds it.
                ConvertCijtoCj(I, Cij, cj, machineallocation);
                // The trial state starts as an element-wise copy of the committed state; copying
                // rather than sharing lists and arrays lets a neighborhood change the trial
                // without touching the committed solution.
                for (int p = 0; p < I; p++)
                {
                    localmachineallocation[p].Clear();
                    for (int i = 0; i < machineallocation[p].Count; i++)
                    {
                        localmachineallocation[p].Add(machineallocation[p][i]);
                    }
                }
                for (int row = 0; row < I; row++)
                {
                    for (int column = 0; column < J; column++)
                    {
                        localCij[row, column] = Cij[row, column];
                    }
                }
                for (int a = 0; a < J; a++)
                {
                    localcj[a] = cj[a];
                }


                // One round: neighborhoods 1 to 5 run in turn, each only after the previous one
                // failed to improve. The first improvement ends the round, so the next round
                // starts again with neighborhood 1.
                while (true)
                {
                    N1count++;
                    logwriter.WriteLine("entering N1");
                    // Neighborhood1 changes localmachineallocation in place and returns the same
                    // array, so this assignment keeps the list array unchanged.
                    localmachineallocation = Neighborhood1(I, J, K, localmachineallocation, initialjobsdata, bestresultXijk, deltaK, deltaS, rnd, maxp, localcj, tardinessjobbased);
                    // Completion times are recomputed from the new order and each job's ready and
                    // processing times, then spread into localCij, which the GAP model reads.
                    UpdateCj(localmachineallocation, initialjobsdata, localcj, I);
                    ConvertCjtoCij(I, J, localmachineallocation, localcj, localCij);
                    timeelapsed = DateTime.Now;
                    timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                    // A break anywhere in this round leaves the while loop, not only the enclosing
                    // if, after writing the current best to the result file.
                    if (timediff > 3600)
                    {
                        resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                        resultwriter.Flush();
                        break;
                    }
                    // Each GAP pass is given only the seconds left of the hour as its duration, so
                    // late trials get less time.
                    remaintime = 3600.0 - timediff;
                    // ApplyGapAndGapImprovement changes localmachineallocation and localCij in
                    // place when its second stage succeeds, which is why a failed trial must
                    // restore them from the committed copies.
                    cont = ApplyGapAndGapImprovement(I, J, K, initialjobsdata, localmachineallocation, localCij, deltaK, deltaS, V, bestobjective, bestallocation, bestcompletiontimes, logwriter, remaintime);

                    // bestresultXijk takes the trial's Xijk whether or not it improved; a failed
                    // trial puts the committed values back below. If GAP was not solved to
                    // optimality this copies an all-zero array.
                    for (int i = 0; i < I; i++)
                    {
                        for (int j = 0; j < J; j++)
                        {
                            for (int k = 0; k < K; k++)
                            {
                                bestresultXijk[i, j, k] = cont.Xijk[i, j, k];
                            }
                        }
                    }

                    timeelapsed = DateTime.Now;
                    timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                    // Second time check after the GAP pass, so no further neighborhood starts once
                    // the hour has passed during a solve.
                    if (timediff > 3600)
                    {
                        resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                        resultwriter.Flush();
                        break;
                    }
                    // Improvement means one of the two stages beat the best objective passed in.
                    // The trial allocation, Cij and Xijk then become the committed solution by
                    // element-wise copy.
                    if (cont.improvement)
                    {
                        N1improve++;
                        for (int i = 0; i < I; i++)
                        {
                            machineallocation[i].Clear();
                            for (int j = 0; j < localmachineallocation[i].Count; j++)
                            {
                                machineallocation[i].Add(localmachineallocation[i][j]);
                            }
                        }
                        for (int row = 0; row < I; row++)
                        {
                            for (int column = 0; column < J; column++)
                            {
                                Cij[row, column] = localCij[row, column];
                            }
                        }
                        // cj is read from the committed Cij, so after a successful second stage it
                        // holds the per-machine model times rather than the UpdateCj values still
                        // in localcj.
                        for (int i = 0; i < I; i++)
                        {
                            foreach (var j in machineallocation[i])
                            {
                                cj[j] = Cij[i, j];
                            }
                        }
                        for (int s = 0; s < I; s++)
                        {
                            for (int t = 0; t < J; t++)
                            {
                                for (int u = 0; u < K; u++)
                                {
                                    resultXijk[s, t, u] = bestresultXijk[s, t, u];
                                }
                            }

                        }
                        // Besides the first pass, bestobjective moves only on a reported
                        // improvement, so each later ApplyGapAndGapImprovement call must beat this
                        // value.
                        bestobjective = cont.bestobj;
                        bestallocation = cont.bestallocation;
                    }
                    // n2loop records that neighborhood 1 failed; when it stays false the round
                    // ends and the next one starts with neighborhood 1.
                    bool n2loop = false;
                    // Rolls the trial state back to the committed solution, so neighborhood 2
                    // starts from the same point neighborhood 1 did, not from the rejected move.
                    if (!(cont.improvement))
                    {
                        n2loop = true;
                        for (int i = 0; i < I; i++)
                        {
                            localmachineallocation[i].Clear();
                            for (int j = 0; j < machineallocation[i].Count; j++)
                            {
                                localmachineallocation[i].Add(machineallocation[i][j]);
                            }
                        }
                        for (int row = 0; row < I; row++)
                        {
                            for (int column = 0; column < J; column++)
                            {
                                localCij[row, column] = Cij[row, column];
                            }
                        }
                        for (int i = 0; i < I; i++)
                        {
                            foreach (var j in machineallocation[i])
                            {
                                localcj[j] = Cij[i, j];
                            }
                        }
                        // bestresultXijk is reset to the committed Xijk, undoing the copy of the
                        // rejected trial's values made after the GAP pass.
                        for (int row = 0; row < I; row++)
                        {
                            for (int column = 0; column < J; column++)
                            {
                                for (int k = 0; k < K; k++)
                                {
                                    bestresultXijk[row, column, k] = resultXijk[row, column, k];
                                }
                            }
                        }
                    }


                    // Neighborhood 2 follows the same move, refresh, time check, evaluate and
                    // commit-or-roll-back steps as neighborhood 1.
                    if (n2loop)
                    {
                        logwriter.WriteLine("enteringN2");
                        N2count++;
                        // Swap move of Neighborhood2, which needs localcj for each job's current
                        // start time; after a roll-back localcj comes from the committed Cij.
                        localmachineallocation = Neighborhood2(I, J, K, localmachineallocation, initialjobsdata, bestresultXijk, deltaK, deltaS, rnd, maxp, localcj, tardinessjobbased);
                        UpdateCj(localmachineallocation, initialjobsdata, localcj, I);
                        ConvertCjtoCij(I, J, localmachineallocation, localcj, localCij);
                        timeelapsed = DateTime.Now;
                        timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                        if (timediff > 3600)
                        {
                            resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                            resultwriter.Flush();
                            break;
                        }
                        remaintime = 3600.0 - timediff;
                        cont = ApplyGapAndGapImprovement(I, J, K, initialjobsdata, localmachineallocation, localCij, deltaK, deltaS, V, bestobjective, bestallocation, bestcompletiontimes, logwriter, remaintime);

                        for (int i = 0; i < I; i++)
                        {
                            for (int j = 0; j < J; j++)
                            {
                                for (int k = 0; k < K; k++)
                                {
                                    bestresultXijk[i, j, k] = cont.Xijk[i, j, k];
                                }
                            }
                        }
                        // Commit works exactly as for neighborhood 1, so the committed state
                        // always reflects the resequenced trial returned by
                        // ApplyGapAndGapImprovement.
                        if (cont.improvement)
                        {
                            N2improve++;
                            for (int i = 0; i < I; i++)
                            {
                                machineallocation[i].Clear();
                                for (int j = 0; j < localmachineallocation[i].Count; j++)
                                {
                                    machineallocation[i].Add(localmachineallocation[i][j]);
                                }
                            }
                            for (int row = 0; row < I; row++)
                            {
                                for (int column = 0; column < J; column++)
                                {
                                    Cij[row, column] = localCij[row, column];
                                }
                            }
                            for (int i = 0; i < I; i++)
                            {
                                foreach (var j in machineallocation[i])
                                {
                                    cj[j] = Cij[i, j];
                                }
                            }
                            for (int row = 0; row < I; row++)
                            {
                                for (int column = 0; column < J; column++)
                                {
                                    for (int k = 0; k < K; k++)
                                    {
                                        resultXijk[row, column, k] = bestresultXijk[row, column, k];
                                    }
                                }
                            }
                            bestobjective = cont.bestobj;
                            bestallocation = cont.bestallocation;
                        }
                        timeelapsed = DateTime.Now;
                        timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                        // Checked before deciding whether neighborhood 3 runs, so a long GAP pass
                        // near the limit ends the search here.
                        if (timediff > 3600)
                        {
                            resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                            resultwriter.Flush();
                            break;
                        }
                        // n3loop is set only when neighborhood 2 also failed; the roll-back that
                        // follows restores the committed state for neighborhood 3.
                        bool n3loop = false;
                        if (!(cont.improvement))
                        {
                            n3loop = true;
                            for (int i = 0; i < I; i++)
                            {
                                localmachineallocation[i].Clear();
                                for (int j = 0; j < machineallocation[i].Count; j++)
                                {
                                    localmachineallocation[i].Add(machineallocation[i][j]);
                                }
                            }
                            for (int row = 0; row < I; row++)
                            {
                                for (int column = 0; column < J; column++)
                                {
                                    localCij[row, column] = Cij[row, column];
                                }
                            }
                            for (int i = 0; i < I; i++)
                            {
                                foreach (var j in machineallocation[i])
                                {
                                    localcj[j] = Cij[i, j];
                                }
                            }
                            for (int row = 0; row < I; row++)
                            {
                                for (int column = 0; column < J; column++)
                                {
                                    for (int k = 0; k < K; k++)
                                    {
                                        bestresultXijk[row, column, k] = resultXijk[row, column, k];
                                    }
                                }
                            }
                        }
                        // Neighborhood 3 runs only after neighborhoods 1 and 2 both failed in this
                        // round.
                        if (n3loop)
                        {
                            logwriter.WriteLine("entering n3");
                            N3count++;
                            // Neighborhood3 picks a job on the most tardy machine, judged with the
                            // current bestresultXijk, and swaps or reinserts it next to a job with
                            // a close ready time.
                            localmachineallocation = Neighborhood3(I, J, K, localmachineallocation, initialjobsdata, bestresultXijk, deltaK, deltaS, rnd, maxp, localcj, tardinessjobbased);
                            UpdateCj(localmachineallocation, initialjobsdata, localcj, I);
                            ConvertCjtoCij(I, J, localmachineallocation, localcj, localCij);
                            timeelapsed = DateTime.Now;
                            timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                            if (timediff > 3600)
                            {
                                resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                                resultwriter.Flush();
                                break;
                            }
                            remaintime = 3600.0 - timediff;
                            cont = ApplyGapAndGapImprovement(I, J, K, initialjobsdata, localmachineallocation, localCij, deltaK, deltaS, V, bestobjective, bestallocation, bestcompletiontimes, logwriter, remaintime);
                            for (int i = 0; i < I; i++)
                            {
                                for (int j = 0; j < J; j++)
                                {
                                    for (int k = 0; k < K; k++)
                                    {
                                        bestresultXijk[i, j, k] = cont.Xijk[i, j, k];
                                    }
                                }
                            }
                            // Commit on improvement; the round then ends without trying
                            // neighborhoods 4 and 5.
                            if (cont.improvement)
                            {
                                N3improve++;
                                for (int i = 0; i < I; i++)
                                {
                                    machineallocation[i].Clear();
                                    for (int j = 0; j < localmachineallocation[i].Count; j++)
                                    {
                                        machineallocation[i].Add(localmachineallocation[i][j]);
                                    }
                                }
                                for (int row = 0; row < I; row++)
                                {
                                    for (int column = 0; column < J; column++)
                                    {
                                        Cij[row, column] = localCij[row, column];
                                    }
                                }
                                for (int i = 0; i < I; i++)
                                {
                                    foreach (var j in machineallocation[i])
                                    {
                                        cj[j] = Cij[i, j];
                                    }
                                }
                                for (int row = 0; row < I; row++)
                                {
                                    for (int column = 0; column < J; column++)
                                    {
                                        for (int k = 0; k < K; k++)
                                        {
                                            resultXijk[row, column, k] = bestresultXijk[row, column, k];
                                        }
                                    }
                                }
                                bestobjective = cont.bestobj;
                                bestallocation = cont.bestallocation;
                            }
                            timeelapsed = DateTime.Now;
                            timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                            if (timediff > 3600)
                            {
                                resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                                resultwriter.Flush();
                                break;
                            }
                            // n4loop is set only when neighborhoods 1 to 3 all failed.
                            bool n4loop = false;
                            if (!(cont.improvement))
                            {
                                n4loop = true;
                                for (int i = 0; i < I; i++)
                                {
                                    localmachineallocation[i].Clear();
                                    for (int j = 0; j < machineallocation[i].Count; j++)
                                    {
                                        localmachineallocation[i].Add(machineallocation[i][j]);
                                    }
                                }
                                for (int row = 0; row < I; row++)
                                {
                                    for (int column = 0; column < J; column++)
                                    {
                                        localCij[row, column] = Cij[row, column];
                                    }
                                }
                                for (int i = 0; i < I; i++)
                                {
                                    foreach (var j in machineallocation[i])
                                    {
                                        localcj[j] = Cij[i, j];
                                    }
                                }
                                for (int row = 0; row < I; row++)
                                {
                                    for (int column = 0; column < J; column++)
                                    {
                                        for (int k = 0; k < K; k++)
                                        {
                                            bestresultXijk[row, column, k] = resultXijk[row, column, k];
                                        }
                                    }
                                }


                            }

                            // Neighborhood 4 runs only after the first three neighborhoods failed
                            // in this round.
                            if (n4loop)
                            {
                                N4count++;
                                logwriter.WriteLine("entering n4");
                                // Unlike Neighborhood3, Neighborhood4 picks its machine uniformly
                                // at random instead of the most tardy one, and always exchanges
                                // positions.
                                localmachineallocation = Neighborhood4(I, J, K, localmachineallocation, initialjobsdata, bestresultXijk, deltaK, deltaS, rnd, maxp, localcj, tardinessjobbased);
                                UpdateCj(localmachineallocation, initialjobsdata, localcj, I);
                                ConvertCjtoCij(I, J, localmachineallocation, localcj, localCij);
                                timeelapsed = DateTime.Now;
                                timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                                if (timediff > 3600)
                                {
                                    resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                                    resultwriter.Flush();
                                    break;
                                }
                                remaintime = 3600.0 - timediff;
                                cont = ApplyGapAndGapImprovement(I, J, K, initialjobsdata, localmachineallocation, localCij, deltaK, deltaS, V, bestobjective, bestallocation, bestcompletiontimes, logwriter, remaintime);
                                for (int i = 0; i < I; i++)
                                {
                                    for (int j = 0; j < J; j++)
                                    {
                                        for (int k = 0; k < K; k++)
                                        {
                                            bestresultXijk[i, j, k] = cont.Xijk[i, j, k];
                                        }
                                    }
                                }
                                if (cont.improvement)
                                {
                                    N4improve++;
                                    for (int i = 0; i < I; i++)
                                    {
                                        machineallocation[i].Clear();
                                        for (int j = 0; j < localmachineallocation[i].Count; j++)
                                        {
                                            machineallocation[i].Add(localmachineallocation[i][j]);
                                        }
                                    }
                                    for (int row = 0; row < I; row++)
                                    {
                                        for (int column = 0; column < J; column++)
                                        {
                                            Cij[row, column] = localCij[row, column];
                                        }
                                    }
                                    for (int i = 0; i < I; i++)
                                    {
                                        foreach (var j in machineallocation[i])
                                        {
                                            cj[j] = Cij[i, j];
                                        }
                                    }
                                    for (int row = 0; row < I; row++)
                                    {
                                        for (int column = 0; column < J; column++)
                                        {
                                            for (int k = 0; k < K; k++)
                                            {
                                                resultXijk[row, column, k] = bestresultXijk[row, column, k];
                                            }
                                        }
                                    }
                                    bestobjective = cont.bestobj;
                                    bestallocation = cont.bestallocation;
                                }

                                timeelapsed = DateTime.Now;
                                timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                                if (timediff > 3600)
                                {
                                    resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                                    resultwriter.Flush();
                                    break;
                                }
                                // n5loop is set only when neighborhoods 1 to 4 all failed.
                                bool n5loop = false;
                                if (!(cont.improvement))
                                {
                                    n5loop = true;
                                    for (int i = 0; i < I; i++)
                                    {
                                        localmachineallocation[i].Clear();
                                        for (int j = 0; j < machineallocation[i].Count; j++)
                                        {
                                            localmachineallocation[i].Add(machineallocation[i][j]);
                                        }
                                    }
                                    for (int row = 0; row < I; row++)
                                    {
                                        for (int column = 0; column < J; column++)
                                        {
                                            localCij[row, column] = Cij[row, column];
                                        }
                                    }
                                    for (int i = 0; i < I; i++)
                                    {
                                        foreach (var j in machineallocation[i])
                                        {
                                            localcj[j] = Cij[i, j];
                                        }
                                    }
                                    for (int row = 0; row < I; row++)
                                    {
                                        for (int column = 0; column < J; column++)
                                        {
                                            for (int k = 0; k < K; k++)
                                            {
                                                bestresultXijk[row, column, k] = resultXijk[row, column, k];
                                            }
                                        }
                                    }
                                }

                                // Last neighborhood of the round; it writes no log line before its
                                // move, unlike the others.
                                if (n5loop)
                                {
                                    N5count++;
                                    // Neighborhood5 makes three random pair exchanges over all
                                    // jobs, with no use of tardiness or ready times.
                                    localmachineallocation = Neighborhood5(I, J, K, localmachineallocation, initialjobsdata, bestresultXijk, deltaK, deltaS, rnd, maxp, localcj, tardinessjobbased);
                                    UpdateCj(localmachineallocation, initialjobsdata, localcj, I);
                                    ConvertCjtoCij(I, J, localmachineallocation, localcj, localCij);
                                    timeelapsed = DateTime.Now;
                                    timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                                    if (timediff > 3600)
                                    {
                                        resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                                        resultwriter.Flush();
                                        break;
                                    }
                                    remaintime = 3600.0 - timediff;
                                    cont = ApplyGapAndGapImprovement(I, J, K, initialjobsdata, localmachineallocation, localCij, deltaK, deltaS, V, bestobjective, bestallocation, bestcompletiontimes, logwriter, remaintime);

                                    for (int i = 0; i < I; i++)
                                    {
                                        for (int j = 0; j < J; j++)
                                        {
                                            for (int k = 0; k < K; k++)
                                            {
                                                bestresultXijk[i, j, k] = cont.Xijk[i, j, k];
                                            }
                                        }
                                    }
                                    if (cont.improvement)
                                    {
                                        N5improve++;
                                        for (int i = 0; i < I; i++)
                                        {
                                            machineallocation[i].Clear();
                                            for (int j = 0; j < localmachineallocation[i].Count; j++)
                                            {
                                                machineallocation[i].Add(localmachineallocation[i][j]);
                                            }
                                        }
                                        for (int row = 0; row < I; row++)
                                        {
                                            for (int column = 0; column < J; column++)
                                            {
                                                Cij[row, column] = localCij[row, column];
                                            }
                                        }
                                        for (int i = 0; i < I; i++)
                                        {
                                            foreach (var j in machineallocation[i])
                                            {
                                                cj[j] = Cij[i, j];
                                            }
                                        }
                                        for (int row = 0; row < I; row++)
                                        {
                                            for (int column = 0; column < J; column++)
                                            {
                                                for (int k = 0; k < K; k++)
                                                {
                                                    resultXijk[row, column, k] = bestresultXijk[row, column, k];
                                                }
                                            }
                                        }
                                        bestobjective = cont.bestobj;
                                        bestallocation = cont.bestallocation;
                                    }
                                    // A failure of the last neighborhood rolls back the same way,
                                    // so the next round's neighborhood 1 starts from the committed
                                    // solution.
                                    if (!(cont.improvement))
                                    {
                                        for (int i = 0; i < I; i++)
                                        {
                                            localmachineallocation[i].Clear();
                                            for (int j = 0; j < machineallocation[i].Count; j++)
                                            {
                                                localmachineallocation[i].Add(machineallocation[i][j]);
                                            }
                                        }
                                        for (int row = 0; row < I; row++)
                                        {
                                            for (int column = 0; column < J; column++)
                                            {
                                                localCij[row, column] = Cij[row, column];
                                            }
                                        }
                                        for (int i = 0; i < I; i++)
                                        {
                                            foreach (var j in machineallocation[i])
                                            {
                                                localcj[j] = Cij[i, j];
                                            }
                                        }
                                        for (int row = 0; row < I; row++)
                                        {
                                            for (int column = 0; column < J; column++)
                                            {
                                                for (int k = 0; k < K; k++)
                                                {
                                                    bestresultXijk[row, column, k] = resultXijk[row, column, k];
                                                }
                                            }
                                        }
                                    }
                                    timeelapsed = DateTime.Now;
                                    timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                                    if (timediff > 3600)
                                    {
                                        resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                                        resultwriter.Flush();
                                        break;
                                    }
                                    // Only a round in which all five neighborhoods failed reaches
                                    // this increment; it is the sole update of noimprovement.
                                    if (!(cont.improvement))
                                    {
                                        noimprovement++;
                                    }




                                }


                            }
                        }
                    }

                    // Checked after every round that did not time out; noimprovement grows by at
                    // most one per round, so the equality test is hit exactly when it reaches 500.
                    if (noimprovement == 500)
                    {
                        timeelapsed = DateTime.Now;
                        timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                        resultwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                        resultwriter.Flush();
                        break;
                    }

                    // Counts rounds that ran to completion; a time-out or the 500 limit breaks
                    // before this line.
                    VNSiterations++;
                    timeelapsed = DateTime.Now;
                    timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                    // One pair of lines per completed round, so the iteration file shows how the
                    // best objective changed over time.
                    iterationwriter.WriteLine("end of iteration");
                    iterationwriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                }

                timeelapsed = DateTime.Now;
                timediff = (Convert.ToDouble(timeelapsed.Ticks - start.Ticks)) / 10000000;
                // Final statistics for the instance: best objective and time, then run and
                // improvement counts for each neighborhood and the number of completed rounds.
                statswriter.WriteLine("P" + J.ToString() + I.ToString() + K.ToString() + "_" + insCount + "\t" + bestobjective + "\t\t" + timediff);
                statswriter.WriteLine("N1" + "\t" + N1count.ToString() + "\t" + "N1improve" + "\t" + N1improve.ToString());
                statswriter.WriteLine("N2" + "\t" + N2count.ToString() + "\t" + "N2improve" + "\t" + N2improve.ToString());
                statswriter.WriteLine("N3" + "\t" + N3count.ToString() + "\t" + "N3improve" + "\t" + N3improve.ToString());
                statswriter.WriteLine("N4" + "\t" + N4count.ToString() + "\t" + "N4improve" + "\t" + N4improve.ToString());
                statswriter.WriteLine("N5" + "\t" + N5count.ToString() + "\t" + "N5improve" + "\t" + N5improve.ToString());
                statswriter.WriteLine("iteration count " + VNSiterations.ToString());
                resultwriter.Flush();
                statswriter.Flush();

                // All four writers are closed once this instance's results and statistics are
                // written.
                resultwriter.Close();
                statswriter.Close();
                logwriter.Close();
                iterationwriter.Close();
                // Waits for a key press before the next instance or exit, keeping the console
                // open.
                Console.ReadKey();
            }
            
        }
        /// <summary>
        /// Takes a random job from the most tardy machine and pairs it with any other job whose
        /// ready time is within V. At random, it either swaps the two in place or moves the
        /// chosen job to just after the partner. The window doubles until a partner exists. With J
        /// = 1 there is never one, so the loop does not end.
        /// </summary>
        private static List<int>[] Neighborhood3(int I, int J, int K, List<int>[] machineallocation, Job[] initialjobsdata, double[,,] resultXijk, double[] deltaK, double deltaS, Random rnd, double maxp, double[] cj, double[] ej)
        {
            // The Xijk passed in comes from the last solved solution while machineallocation may
            // already differ from it; tardiness is summed over the jobs each machine holds now.
            double[] tardinesseachmachine = CalculateTardinessForEachMachine(I, J, K, machineallocation, initialjobsdata, resultXijk, deltaK, ej);
            // IndexOf on the maximum picks the lowest-numbered machine on ties, so when no machine
            // is tardy, machine 0 is chosen.
            int maxindex = Array.IndexOf(tardinesseachmachine, tardinesseachmachine.Max());
            // An empty most-tardy machine leaves the allocation unchanged.
            if (machineallocation[maxindex].Count > 0)
            {
                // samemachinejobs is a copy used only for its count; the drawn position jobcount
                // indexes the real list.
                List<int> potentialtopaired = new List<int>();
                List<int> samemachinejobs = new List<int>();
                foreach (var item in machineallocation[maxindex])
                {
                    samemachinejobs.Add(item);
                }
                int jobcount = rnd.Next(0, samemachinejobs.Count());
                int selectedjob = machineallocation[maxindex][jobcount];
                // The window starts at maxp and doubles until some partner qualifies. maxp is
                // passed by value, so the caller's value is unchanged. Example: maxp 10 and a
                // nearest ready-time gap of 25 needs windows 10, 20, then 40. A maxp of zero or
                // less never widens the window.
                while (true)
                {
                    for (int i = 0; i < I; i++)
                    {
                        foreach (var j in machineallocation[i])
                        {
                            // The window tested here is maxp, and it covers every machine
                            // including the selected job's own; the comparison is strict, so a gap
                            // equal to maxp does not qualify.
                            if ((Math.Abs(initialjobsdata[j].readytime - initialjobsdata[selectedjob].readytime) < maxp) && j != selectedjob)
                            {
                                potentialtopaired.Add(j);
                            }
                        }
                    }
                    if (potentialtopaired.Count > 0)
                    {

                        int requiredmachinesjobcount = rnd.Next(0, potentialtopaired.Count);
                        int requiredmachinesjob = potentialtopaired[requiredmachinesjobcount];
                        // 999 is always replaced, since the partner was drawn from these lists; if
                        // a job were listed on several machines, the last one found would be used.
                        int requiredmachine = 999;
                        for (int a = 0; a < I; a++)
                        {
                            if (machineallocation[a].Contains(requiredmachinesjob))
                            {
                                requiredmachine = a;
                            }
                        }
                        // A coin flip chooses between exchanging the two jobs' positions and
                        // moving the selected job to just after the partner.
                        int insertfirst = rnd.Next(0, 2);
                        if (insertfirst == 0)
                        {
                            int indexonneighbour = machineallocation[requiredmachine].IndexOf(requiredmachinesjob);
                            // Exchange: each job takes the other's slot, so machine loads change
                            // only when the two are on different machines.
                            machineallocation[maxindex][jobcount] = requiredmachinesjob;
                            machineallocation[requiredmachine][indexonneighbour] = selectedjob;
                        }
                        else
                        {
                            // Move: the job is inserted after the partner first, then Remove
                            // deletes the first occurrence of the selected job from the most tardy
                            // machine.
                            int newindex = machineallocation[requiredmachine].IndexOf(requiredmachinesjob) + 1;
                            machineallocation[requiredmachine].Insert(newindex, selectedjob);
                            machineallocation[maxindex].Remove(selectedjob);
                        }
                        break;
                    }
                    else
                    {
                        maxp = 2 * maxp;
                        // Cleared before the next, wider scan, which adds again every job that
                        // already qualified.
                        potentialtopaired.Clear();
                    }
                }
            }

            return machineallocation;
        }
        /// <summary>
        /// Rebuilds Cij from cj for the current allocation: every cell is zeroed, then each job's
        /// time goes into the row of each machine that lists it. Cij is changed in place, and a job
        /// on no machine ends with an all-zero column.
        /// </summary>
        private static void ConvertCjtoCij(int I, int J, List<int>[] machineallocation, double[] cj, double[,] Cij)
        {
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    Cij[i, j] = 0;
                }
            }
            for (int i = 0; i < I; i++)
            {
                foreach (var j in machineallocation[i])
                {
                    Cij[i, j] = cj[j];
                }
            }
        }
        /// <summary>
        /// Recomputes completion times in list order on each machine, waiting only for ready times:
        /// the first job ends at ready plus processing, each later job at max(ready, previous end)
        /// plus processing. Example: ready/processing 0/5, 3/4 and 20/2 give 5, 9 and 22. Jobs on
        /// no machine keep their old cj entries.
        /// </summary>
        private static void UpdateCj(List<int>[] machineallocation, Job[] initialjobsdata, double[] cj,int I)
        {
            for (int i = 0; i < I; i++)
            {
                if (machineallocation[i].Count() > 0)
                {
                    int requiredjob = machineallocation[i][0];
                    cj[requiredjob] = initialjobsdata[requiredjob].readytime + initialjobsdata[requiredjob].processingtime;
                    for (int a = 1; a < machineallocation[i].Count; a++)
                    {
                        requiredjob = machineallocation[i][a];
                        cj[requiredjob] = Math.Max(initialjobsdata[requiredjob].readytime + initialjobsdata[requiredjob].processingtime, cj[machineallocation[i][a - 1]] + initialjobsdata[requiredjob].processingtime);
                    }
                }

            }
        }
        /// <summary>
        /// Fills cj from Cij, reading each job from the row of the machine that lists it; jobs on
        /// no machine keep their previous values.
        /// </summary>
        private static void ConvertCijtoCj(int I, double[,] Cij, double[] cj, List<int>[] machineallocation)
        {
            for (int i = 0; i < I; i++)
            {
                foreach (var j in machineallocation[i])
                {
                    cj[j] = Cij[i, j];
                }
            }
        }
        /// <summary>
        /// Rebuilds every machine's list in ascending completion-time order. Each of J passes takes
        /// the smallest remaining time (lowest job index on ties), appends that job to every
        /// machine i with an Xijk entry above 0.5 for some k, once per such k, then sets its time
        /// to positive infinity, consuming the caller's array. Example: times 7, 3, 9 give order 1,
        /// 0, 2. A job with no entry above 0.5 ends in no list.
        /// </summary>
        private static void Getsequencefromcompletiontimes(double[] completiontimesforlineup, int I, int K, int J, double[,,] resultXijk, List<int>[] machineallocation)
        {
            for (int i = 0; i < I; i++)
            {
                machineallocation[i].Clear();
            }
            for (int v = 0; v < J; v++)
            {
                double mincompletiontime = completiontimesforlineup.Min();
                int minindex = Array.IndexOf(completiontimesforlineup, mincompletiontime);
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (resultXijk[i, minindex, k] > 0.5)
                        {
                            machineallocation[i].Add(minindex);
                        }
                    }
                }
                completiontimesforlineup[minindex] = Double.PositiveInfinity;
            }

        }
        /// <summary>
        /// Exchanges a random job of the most tardy machine with a partner on any machine that is
        /// no longer, became ready before the selected job's current start (completion minus
        /// processing), and whose ready time is not maxp or more before the selected job's.
        /// Example: selected job processing 6, ready 8, completion 16, so start 10; a job with
        /// processing 4 and ready 5 passes because 6 ≥ 4, 10 &gt; 5 and 5 − 8 = −3 &gt; −maxp when
        /// maxp exceeds 3. Unlike Neighborhoods 1, 3 and 4, maxp is never widened here.
        /// </summary>
        private static List<int>[] Neighborhood2(int I, int J, int K, List<int>[] machineallocation, Job[] initialjobsdata, double[,,] Xijk, double[] deldates, double deltaS, Random rnd, double maxp, double[] completiontimes, double[] tardinesspenalty)
        {
            double[] localtotaltardy = CalculateTardinessForEachMachine(I, J, K, machineallocation, initialjobsdata, Xijk, deldates, tardinesspenalty);
            // Ties go to the lowest-numbered machine, as IndexOf returns the first maximum.
            int machinewithmaxtardiness = Array.IndexOf(localtotaltardy, localtotaltardy.Max());
            if (machineallocation[machinewithmaxtardiness].Count > 0)
            {
                List<int> jobstoswapping = new List<int>();
                List<int> localmachineallocation = new List<int>();
                foreach (var item in machineallocation[machinewithmaxtardiness])
                {
                    localmachineallocation.Add(item);
                }
                // Jobs of the machine are drawn in random order without repeats until one finds a
                // partner or none remain.
                while (true)
                {
                    int selectedjobcount = rnd.Next(0, localmachineallocation.Count());

                    int selectedjob = localmachineallocation[selectedjobcount];
                    // The drawn job leaves the pool, so each job of the machine is tried at most
                    // once.
                    localmachineallocation.Remove(selectedjob);
                    for (int a = 0; a < I; a++)
                    {
                        foreach (var item in machineallocation[a])
                        {
                            // Candidates come from every machine, including the selected job's
                            // own.
                            if (item != selectedjob && initialjobsdata[selectedjob].processingtime >= initialjobsdata[item].processingtime && completiontimes[selectedjob] - initialjobsdata[selectedjob].processingtime > initialjobsdata[item].readytime
                                && initialjobsdata[item].readytime - initialjobsdata[selectedjob].readytime > -maxp)
                            {
                                jobstoswapping.Add(item);
                            }
                        }
                    }
                    // jobstoswapping is non-empty only when the loop breaks, so it is empty at
                    // every new draw.
                    if (jobstoswapping.Count > 0)
                    {
                        int jobstoswappingcount = rnd.Next(0, jobstoswapping.Count());
                        int jobetoswap = jobstoswapping[jobstoswappingcount];
                        int machinewithjobtoswap = 999;
                        for (int a = 0; a < I; a++)
                        {
                            if (machineallocation[a].Contains(jobetoswap))
                            {
                                machinewithjobtoswap = a;
                            }
                        }
                        int indexonneighbour = machineallocation[machinewithjobtoswap].IndexOf(jobetoswap);
                        int indexofselectedjob = machineallocation[machinewithmaxtardiness].IndexOf(selectedjob);
                        machineallocation[machinewithmaxtardiness][indexofselectedjob] = jobetoswap;
                        machineallocation[machinewithjobtoswap][indexonneighbour] = selectedjob;
                        break;
                    }
                    else
                    {
                        // Every job of the machine was tried without a partner, so the allocation
                        // comes back unchanged.
                        if (localmachineallocation.Count == 0)
                        {
                            break;
                        }
                    }
                }

            }

            return machineallocation;
        }
        /// <summary>
        /// Moves one random job from the most tardy machine to the machine with the most spare
        /// capacity, placing it just after a job there that finishes no earlier than maxp before
        /// the moved job's ready time; the window doubles until such a job exists. An empty target
        /// machine receives the job at its end. Ties in either maximum go to the lowest machine
        /// index.
        /// </summary>
        private static List<int>[] Neighborhood1(int I, int J, int K, List<int>[] machineallocation, Job[] initialjobsdata, double[,,] Xijk, double[] deldates, double deltaS, Random rnd, double maxp, double[] completiontimes, double[] tardinesspenalty)
        {
            double[] tardinesseachmachine = CalculateTardinessForEachMachine(I, J, K, machineallocation, initialjobsdata,Xijk, deldates,tardinesspenalty);
            double[] idlenesseachmachine = CalculateIdlenessForEachMachine(I, machineallocation, initialjobsdata, deltaS);
            int tardinesmachineindex = Array.IndexOf(tardinesseachmachine, tardinesseachmachine.Max());
            int idlenessmachineindex = Array.IndexOf(idlenesseachmachine, idlenesseachmachine.Max());
            // When one machine is both most tardy and most idle, its idleness is set to negative
            // infinity so the next most idle machine becomes the target; with a single machine
            // both indices stay 0.
            if (tardinesmachineindex == idlenessmachineindex)
            {
                idlenesseachmachine[idlenessmachineindex] = Double.NegativeInfinity;
                idlenessmachineindex = Array.IndexOf(idlenesseachmachine, idlenesseachmachine.Max());
            }

            // An empty most-tardy machine means no move.
            if (machineallocation[tardinesmachineindex].Count > 0)
            {

                int selectedjobonthatmachinecount = rnd.Next(0, machineallocation[tardinesmachineindex].Count);
                int selectedjob = machineallocation[tardinesmachineindex][selectedjobonthatmachinecount];
                List<int> potentionaltopair = new List<int>();
                if (machineallocation[idlenessmachineindex].Count > 0)
                {
                    while (true)
                    {
                        foreach (var j in machineallocation[idlenessmachineindex])
                        {
                            // Jobs qualify when they end at or after the selected job's ready time
                            // minus maxp; for ready 50 and maxp 10, jobs ending at 40 or later
                            // qualify. Doubling maxp widens this only while maxp is positive.
                            if (initialjobsdata[selectedjob].readytime - maxp <= completiontimes[j])
                            {
                                potentionaltopair.Add(j);
                            }
                        }
                        if (potentionaltopair.Count > 0)
                        {
                            int selectedjobonidlenessmachinecount = rnd.Next(0, potentionaltopair.Count);
                            int selectedjobtopair = potentionaltopair[selectedjobonidlenessmachinecount];
                            int newindex = machineallocation[idlenessmachineindex].IndexOf(selectedjobtopair) + 1;
                            machineallocation[idlenessmachineindex].Insert(newindex, selectedjob);
                            machineallocation[tardinesmachineindex].Remove(selectedjob);
                            break;
                        }
                        else
                        {
                            maxp = 2 * maxp;
                            potentionaltopair.Clear();
                        }
                    }
                }
                else
                {
                    // The target machine has no job to follow, so the moved job is appended.
                    machineallocation[idlenessmachineindex].Add(selectedjob);
                    machineallocation[tardinesmachineindex].Remove(selectedjob);
                }
            }
            return machineallocation;
        }
        /// <summary>
        /// Spare capacity per machine: deltas minus the total processing time of its jobs, negative
        /// when overloaded; deltas 100 with jobs of 30 and 45 gives 25.
        /// </summary>
        private static double[] CalculateIdlenessForEachMachine(int I, List<int>[] machineallocation, Job[] initialjobsdata, double deltas)
        {
            double[] idleness = new double[I];
            for (int i = 0; i < I; i++)
            {
                idleness[i] = deltas;
            }
            for (int i = 0; i < I; i++)
            {
                foreach (var j in machineallocation[i])
                {
                    idleness[i] -= initialjobsdata[j].processingtime;
                }
            }
            return idleness;
        }
        /// <summary>
        /// Weighted tardiness per machine. A job's value uses the delivery index k for which Xijk
        /// on its current machine exceeds 0.9 (the last such k if several): max(deldates[k] −
        /// duedate, 0) × penalty. Example: delivery 50, due 40, penalty 2 gives 20. A job with no
        /// such entry on its current machine, as after a move to another machine, counts as 0.
        /// </summary>
        private static double[] CalculateTardinessForEachMachine(int I, int J, int K, List<int>[] machineallocation, Job[] initialjobsdata, double[,,] Xijk, double[] deldates, double[]tardinesspenalty)
        {
            double[] totaltardy = new double[I];
            double[] tardinessperjob = new double[J];
            // newdeldat refers to the same array as deldates; nothing is copied.
            double[] newdeldat = deldates;
            for (int i = 0; i < I; i++)
            {
                foreach (var j in machineallocation[i])
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (Xijk[i, j, k] > 0.9)
                        {
                            tardinessperjob[j] = Math.Max(newdeldat[k] - initialjobsdata[j].duedate, 0) * tardinesspenalty[j];
                        }
                    }
                }

            }

            for (int i = 0; i < I; i++)
            {
                foreach (var j in machineallocation[i])
                {
                    totaltardy[i] = totaltardy[i] + tardinessperjob[j];
                }
            }

            return totaltardy;

        }
        /// <summary>
        /// Evaluates a candidate allocation in two stages. The GAP model is solved on the
        /// allocation and Cij, and only an Optimal status counts. Then one GapImprovement model per
        /// machine is solved with the GAP Xijk; if every one is Optimal their objectives are
        /// summed, and the allocation and Cij are resequenced and rewritten in place. improvement
        /// is set when either stage's objective is below the bestobjective passed in, and
        /// bestallocation is then overwritten in place.
        /// </summary>
        private static Container ApplyGapAndGapImprovement(int I, int J, int K, Job[] initialjobsdata, List<int>[] machineallocation, double[,] Cij, double[] deltaK, double deltaS, double V, double bestobjective, List<int>[] bestallocation, double[] bestcompletiontimes, StreamWriter logwriter, double duration)
        {
            logwriter.WriteLine("appliying gap and gap2");
            bool gapfeas = false;
            bool gap2feas = false;
            bool improvement = false;
            double[] completiontimesfromgap2 = new double[J];
            double[,,] Xijk = new double[I, J, K];
            Container cont = new Container();
            double[] completiontimesforlineup = new double[J];
            // Measured from here so the per-machine models get duration minus the time the GAP
            // solve took.
            DateTime startTime = DateTime.Now;
            GAP model = new GAP(initialjobsdata, machineallocation, Cij, deltaK, deltaS, I, J, K, V, duration);
            Cplex.Status solutionstatu = model.SolveModel();
            // Any status other than Optimal, including a feasible but unproven one, is treated as
            // no result; only Infeasible is logged.
            if (solutionstatu == Cplex.Status.Optimal)
            {
                gapfeas = true;
                Xijk = model.GetgapXijk(machineallocation);
                double check = model.GetObjectiveValueofModel();
                // Compared with the best objective from the caller; on success bestcompletiontimes
                // takes the Cij times of the allocation as it was passed in.
                if (check < bestobjective)
                {
                    improvement = true;
                    bestobjective = check;
                    for (int i = 0; i < I; i++)
                    {
                        bestallocation[i].Clear();
                        for (int j = 0; j < machineallocation[i].Count; j++)
                        {
                            bestallocation[i].Add(machineallocation[i][j]);
                        }
                    }
                    for (int a = 0; a < I; a++)
                    {
                        foreach (var item in machineallocation[a])
                        {
                            bestcompletiontimes[item] = Cij[a, item];
                        }
                    }
                }
                Console.WriteLine("gap solution" + "   " + check);
                logwriter.WriteLine(" gap feasible gap objective = " + check);
                double totalobjforgap2 = 0;
                DateTime checktime = DateTime.Now;
                double dur = (Convert.ToDouble(checktime.Ticks - startTime.Ticks)) / 10000000;
                // Time left after the GAP solve; for example, duration 3000 s and a 120 s GAP
                // solve leave 2880 s, and each machine's model is given all of it rather than a
                // share.
                double newduration = duration - dur;
                for (int s = 0; s < I; s++)
                {
                    // Each per-machine model gets the machine index s, that machine's job list and
                    // the GAP Xijk.
                    GapImprovement model2 = new GapImprovement(initialjobsdata, machineallocation[s], s, Xijk, deltaK, deltaS, I, J, K, newduration);
                    Cplex.Status status2 = model2.SolveModel();
                    if (status2 == Cplex.Status.Optimal)
                    {
                        // gap2feas is set on every success and cleared, with a break, on the first
                        // failure, so it ends true only when every machine solved to optimality.
                        gap2feas = true;
                        totalobjforgap2 = totalobjforgap2 + model2.GetObjectiveValueofModel();
                        foreach (var a in machineallocation[s])
                        {
                            completiontimesfromgap2[a] = model2.GetCjvalue(a);
                            // A second copy is kept because Getsequencefromcompletiontimes
                            // overwrites its input with infinity, while completiontimesfromgap2
                            // must survive for ConvertCjtoCij.
                            completiontimesforlineup[a] = completiontimesfromgap2[a];
                        }
                        model2.EndModel();


                    }
                    else
                    {
                        Console.WriteLine(" status____" + status2);
                        Console.WriteLine("gap2 not optimal");
                        logwriter.WriteLine("gap2 not optimal_____status____" + status2);
                        gap2feas = false;
                        model2.EndModel();
                        break;
                    }

                }
                if (gap2feas)
                {
                    Console.WriteLine("gap2_ " + totalobjforgap2);
                    logwriter.WriteLine("gap2 feasible gap2 objective = " + totalobjforgap2);
                    // Resequencing uses the GAP Xijk to find each job's machine, then Cij is
                    // rebuilt from the new times; both changes land in the caller's arrays.
                    Getsequencefromcompletiontimes(completiontimesforlineup, I, K, J, Xijk, machineallocation);
                    ConvertCjtoCij(I, J, machineallocation, completiontimesfromgap2, Cij);
                    // bestobjective may already have been lowered by the GAP stage, so this total
                    // must beat that value too.
                    if (totalobjforgap2 < bestobjective)
                    {
                        improvement = true;
                        bestobjective = totalobjforgap2;
                        for (int i = 0; i < I; i++)
                        {
                            bestallocation[i].Clear();
                            for (int j = 0; j < machineallocation[i].Count; j++)
                            {
                                bestallocation[i].Add(machineallocation[i][j]);
                            }
                        }
                        logwriter.WriteLine("gap2 improved the objective ");
                        logwriter.WriteLine("now best objective = " + totalobjforgap2);
                        logwriter.Flush();
                    }
                    // bestcompletiontimes takes the per-machine model times whenever this stage
                    // succeeds, whether or not it improved.
                    for (int i = 0; i < J; i++)
                    {
                        bestcompletiontimes[i] = completiontimesfromgap2[i];
                    }
                    // allocationaftergap and gapobjective are set only here; Xijk and cij are set
                    // again below with the same values.
                    cont.Xijk = Xijk;
                    cont.cij = Cij;
                    cont.allocationaftergap = machineallocation;
                    cont.gapobjective = totalobjforgap2;


                }
            }
            else
            {
                if (solutionstatu == Cplex.Status.Infeasible)
                {
                    logwriter.WriteLine("gap infeasible");
                }
            }
            // The GAP model is ended on every path, whatever its status.
            model.EndModel();
            logwriter.Flush();
            // When GAP was not Optimal, Xijk is the all-zero array made above and cij is the
            // caller's unchanged Cij.
            cont.Xijk = Xijk;
            cont.cij = Cij;
            cont.gap2feas = gap2feas;
            cont.gapfeasbility = gapfeas;
            cont.improvement = improvement;
            // bestobj is the lowest of the incoming best and any stage objective that beat it.
            cont.bestobj = bestobjective;
            cont.bestallocation = bestallocation;
            return cont;
        }

        /// <summary>
        /// Exchanges the positions of a random job on a random machine and a partner from any
        /// machine whose ready time differs by less than maxp, doubling the window until a partner
        /// exists. An empty chosen machine leaves the allocation unchanged. With a single job, or
        /// with maxp zero or less, no partner ever qualifies and the loop does not end.
        /// </summary>
        private static List<int>[] Neighborhood4(int I, int J, int K, List<int>[] machineallocation, Job[] initialjobsdata, double[,,] resultXijk, double[] deltaK, double deltaS, Random rnd, double maxp, double[] cj, double[] ej)
        {
            // rnd.Next(0, I) draws each machine index 0 to I − 1 with equal chance, regardless of
            // tardiness.
            int machineindex = rnd.Next(0, I);
            if (machineallocation[machineindex].Count > 0)
            {
                List<int> potentialtopaired = new List<int>();
                List<int> samemachinejobs = new List<int>();
                foreach (var item in machineallocation[machineindex])
                {
                    samemachinejobs.Add(item);
                }
                int jobcount = rnd.Next(0, samemachinejobs.Count());
                int selectedjob = machineallocation[machineindex][jobcount];
                while (true)
                {
                    for (int i = 0; i < I; i++)
                    {
                        foreach (var j in machineallocation[i])
                        {
                            if ((Math.Abs(initialjobsdata[j].readytime - initialjobsdata[selectedjob].readytime) < maxp) && j != selectedjob)
                            {
                                potentialtopaired.Add(j);
                            }
                        }
                    }
                    // Exchange only; there is no insert variant, so machine job counts never
                    // change here.
                    if (potentialtopaired.Count > 0)
                    {
                        int requiredmachinesjobcount = rnd.Next(0, potentialtopaired.Count);
                        int requiredmachinesjob = potentialtopaired[requiredmachinesjobcount];
                        int requiredmachine = 999;
                        for (int a = 0; a < I; a++)
                        {
                            if (machineallocation[a].Contains(requiredmachinesjob))
                            {
                                requiredmachine = a;
                            }
                        }
                        int indexonneighbour = machineallocation[requiredmachine].IndexOf(requiredmachinesjob);
                        int indexofselectedjob = machineallocation[machineindex].IndexOf(selectedjob);
                        machineallocation[machineindex][indexofselectedjob] = requiredmachinesjob;
                        machineallocation[requiredmachine][indexonneighbour] = selectedjob;
                        break;
                    }
                    else
                    {
                        maxp = 2 * maxp;
                        potentialtopaired.Clear();
                    }
                }
            }
            return machineallocation;
        }
        /// <summary>
        /// Makes three position exchanges between random pairs of jobs, on the same or different
        /// machines. J must be at least 6, or the pool runs empty and jobs[0] throws; every drawn
        /// job must be on some machine, or its machine index stays 999.
        /// </summary>
        private static List<int>[] Neighborhood5(int I, int J, int K, List<int>[] machineallocation, Job[] initialjobsdata, double[,,] resultXijk, double[] deltaK, double deltaS, Random rnd, double maxp, double[] cj, double[] ej)
        {
            List<int> jobs = new List<int>();
            for (int a = 0; a < J; a++)
            {
                jobs.Add(a);
            }
            // Each pass removes both drawn jobs from the pool, so six distinct jobs take part and
            // none is exchanged twice.
            for (int i = 0; i < 3; i++)
            {
                int jobcount = rnd.Next(0, jobs.Count());
                int selectedjob = jobs[jobcount];
                jobs.Remove(selectedjob);
                int jobcount2 = rnd.Next(0, jobs.Count());
                int selectedjob2 = jobs[jobcount2];
                jobs.Remove(selectedjob2);
                int requiredmachinejob1 = 999;
                int requiredmachinejob2 = 999;
                for (int a = 0; a < I; a++)
                {
                    if (machineallocation[a].Contains(selectedjob))
                    {
                        requiredmachinejob1 = a;
                    }
                    if (machineallocation[a].Contains(selectedjob2))
                    {
                        requiredmachinejob2 = a;
                    }
                }
                // Positions are looked up after the previous exchanges, so they reflect the lists
                // as already changed in this call.
                int indexofselectedjob = machineallocation[requiredmachinejob1].IndexOf(selectedjob);
                int indexofselectedjob2 = machineallocation[requiredmachinejob2].IndexOf(selectedjob2);
                machineallocation[requiredmachinejob1][indexofselectedjob] = selectedjob2;
                machineallocation[requiredmachinejob2][indexofselectedjob2] = selectedjob;
            }
            return machineallocation;
        }

    }
}
