/*
 * Generates random scheduling test instances and writes them as text files in ten sets, Sets/Set1
 * to Sets/Set10, with one instance per combination of the parameter arrays in Main. For each
 * instance it draws per-job penalties, processing times and ready times. It estimates a makespan
 * by assigning jobs, in descending ready-time order, to the least loaded machine. From that
 * makespan it derives a horizon, a series of evenly spaced dates and per-job due dates. Job
 * objects exist only for that sort and assignment, so every per-job file is written from the
 * unsorted arrays in job index order.
 */
using System;
using System.Linq;
using System.IO;

namespace CreateParameters
{
    class Program
    {
        /// <summary>
        /// Builds every set and instance in one pass, and writes each instance's files as soon as
        /// its values are computed.
        /// </summary>
        static void Main(string[] args)
        {

            // A single unseeded generator serves all sets and instances, so every run produces
            // different data and later instances depend on earlier draws.
            Random rgen = new Random();
            // SetNo , InstanceNo , n , k , T , MFT/TPT , CDD , DR 
            int[] n = { 80 };
            // The grid has 1 × 2 × 2 × 2 × 2 × 1 = 16 combinations, so each set holds 16
            // instances, Ins1 to Ins16.
            int[] k = { 5, 6 };
            double[] T = { 8, 10 };
            double[] MFT_TPT = { 0.8,  0.5 };
            double[] CDD = { 1.3, 1.5 };
            double[] DR = { 1.2 };
            // Each pass builds one set in its own directory, with its own Instances.txt index.
            for (int m = 0; m < 10; m++)
            {

                string path = @"Sets/Set" + (m + 1);
                System.IO.Directory.CreateDirectory(path);
                // The index file stays open across all 16 instances of the set and is closed only
                // after the loops finish.
                System.IO.StreamWriter InstanceNo = new StreamWriter(path + @"/Instances.txt");
                InstanceNo.WriteLine("InsNo   Job   Machine DelDates Utilization Alpha Gamma");
                // j numbers instances within the current set, restarts at 1 for each set, and
                // names the Ins subfolders.
                int j = 1;
 
                for (int i_n = 0; i_n < n.Length; i_n++)
                {
                    for (int i_k = 0; i_k < k.Length; i_k++)
                    {
                        for (int i_T = 0; i_T < T.Length; i_T++)
                        {
                            for (int i_MFT_TPT = 0; i_MFT_TPT < MFT_TPT.Length; i_MFT_TPT++)
                            {
                                for (int i_CDD = 0; i_CDD < CDD.Length; i_CDD++)
                                {
                                    for (int i_DR = 0; i_DR < DR.Length; i_DR++)
                                    {

                                        int N = n[i_n];
                                        int K = k[i_k];
                                        double Td = T[i_T];
                                        double Mtf = MFT_TPT[i_MFT_TPT];
                                        double Cdd = CDD[i_CDD];
                                        double Dr = DR[i_DR];
                                        int[] Alpha = new int[N];
                                        int[] Gamma = new int[N];
                                        int[] Delta = new int[N];
                                        int[] Ready = new int[N];
                                        int[] JobSize = new int[N];
                                        // d holds Td dates; Td comes from whole-number values, so
                                        // the conversion only changes its type.
                                        int[] d = new int[(Convert.ToInt32(Td))];
                                        int[] DueDate = new int[N];
                                        for (int p = 0; p < N; p++)
                                        {
                                            // The upper bound of Random.Next is exclusive, so each
                                            // earliness penalty is 1 to 4.
                                            Alpha[p] = rgen.Next(1, 5);
                                        }
                                        for (int p = 0; p < N; p++)
                                        {
                                            // The tardiness penalty is drawn from the job's own
                                            // earliness penalty up to 6, so it is never smaller
                                            // than that penalty.
                                            Gamma[p] = rgen.Next(Alpha[p], 7);
                                        }
                                        for (int p = 0; p < N; p++)
                                        {
                                            Delta[p] = rgen.Next(1, 101);
                                        }
                                        double sum = 0;
                                        for (int p = 0; p < N; p++)
                                        {
                                            sum = sum + Delta[p];
                                        }
                                        // AvgPT is the total processing time divided by K + 1. For
                                        // example, a total of 4000 with K = 5 gives about 666.67,
                                        // and ready times are then drawn from 1 to 667.
                                        double AvgPT = sum / (K + 1);
                                        for (int p = 0; p < N; p++)
                                        {
                                            Ready[p] = rgen.Next(1, Convert.ToInt32(AvgPT + 1));
                                        }
                                        for (int p = 0; p < N; p++)
                                        {
                                            // Convert.ToInt32 rounds half to even, so 45 × 0.1 =
                                            // 4.5 gives 4, 55 × 0.1 = 5.5 gives 6, and processing
                                            // times up to 5 give 0.
                                            JobSize[p] = Convert.ToInt32(Delta[p] * 0.1);
                                        }
                                        double sum2 = 0;
                                        for (int p = 0; p < N; p++)
                                        {
                                            sum2 = sum2 + JobSize[p];
                                        }
                                        // For example, job sizes summing to 400 with Td = 8 and
                                        // Mtf = 0.8 give 50 + 1.25 = 51.25, which rounds to 51.
                                        int TPT = Convert.ToInt32((sum2 / Td) + (1 / Mtf));
                                        Job[] jobs = new Job[N];

                                        // Names are assigned before sorting, so each job's name
                                        // keeps its original index plus one.
                                        for (int p = 0; p < N; p++)
                                        {
                                            jobs[p] = new Job(Delta[p], Ready[p], p + 1);
                                        }
                                        // This exchange sort puts the largest ready time first. It
                                        // reorders only jobs; Delta and Ready keep their original
                                        // order.
                                        for (int p = 0; p < N; p++)
                                        {
                                            for (int q = p + 1; q < N; q++)
                                            {
                                                if (jobs[p].readytime < jobs[q].readytime)
                                                {
                                                    Job temp2 = jobs[p];
                                                    jobs[p] = jobs[q];
                                                    jobs[q] = temp2;
                                                }
                                            }
                                        }
                                        // l is each machine's accumulated processing load and
                                        // C_last its latest completion estimate. Only machine 0 is
                                        // seeded, with the first sorted job; the others start at
                                        // zero.
                                        double[] l = new double[K];
                                        double[] C_last = new double[K];
                                        l[0] = jobs[0].processingtime;
                                        C_last[0] = jobs[0].processingtime + jobs[0].readytime;
                                        for (int p = 1; p < N; p++)
                                        {
                                            // The job goes to the machine with the least load,
                                            // taking the lowest index on ties. For example, after
                                            // machine 0 receives a job with processing time 10,
                                            // the next job goes to machine 1, whose load is 0.
                                            double lmin = l.Min();
                                            int machine_no_new = Array.IndexOf(l, lmin);
                                            // Each estimate is the machine's current load plus the
                                            // job's processing and ready times. C_last is replaced
                                            // only when this is larger, so it never decreases.
                                            if (C_last[machine_no_new] < l[machine_no_new] + (jobs[p]).processingtime + (jobs[p]).readytime)
                                            {
                                                C_last[machine_no_new] = l[machine_no_new] + (jobs[p]).processingtime + (jobs[p]).readytime;
                                            }
                                            l[machine_no_new] = l[machine_no_new] + (jobs[p]).processingtime;
                                        }

                                        // The horizon scales the largest estimate by Cdd. For
                                        // example, Cmax 400 with Cdd 1.3 gives 520.
                                        double Cmax = C_last.Max();
                                        int TaT = Convert.ToInt32(Cmax * Cdd);
                                        int[] EarliestCompletion = new int[N];
                                        for (int p = 0; p < N; p++)
                                        {
                                            EarliestCompletion[p] = Delta[p] + Ready[p];
                                        }
                                        // L is the smallest processing-plus-ready sum over all
                                        // jobs. It is the point the date series starts from.
                                        int L = EarliestCompletion.Min();
                                        // The span from L to TaT is split into Td rounded steps.
                                        // For example, L = 20, TaT = 520 and Td = 8 give 62.5,
                                        // which rounds to 62.
                                        int interval = Convert.ToInt32((Convert.ToDouble(TaT) - Convert.ToDouble(L)) / Td);

                                        // Continuing the example, d[0] to d[6] are 82, 144, ...,
                                        // 454.
                                        d[0] = L + interval;
                                        for (int p = 1; p < Td - 1; p++)
                                        {
                                            d[p] = d[p - 1] + interval;
                                        }
                                        // The last date is set to TaT regardless of rounding, so
                                        // in the example d[7] = 520.
                                        d[Convert.ToInt32(Td) - 1] = TaT;
                                        // This exchange sort leaves the dates ascending, even when
                                        // the forced last value or a negative step would break the
                                        // order.
                                        for (int p = 0; p < Td; p++)
                                        {
                                            for (int q = p + 1; q < Td; q++)
                                            {
                                                if (d[p] > d[q])
                                                {
                                                    int m1 = d[p];
                                                    d[p] = d[q];
                                                    d[q] = m1;
                                                }
                                            }
                                        }
                                        // The upper due-date bound scales the horizon by Dr. For
                                        // example, 520 × 1.2 gives 624.
                                        int OmegaStar = Convert.ToInt32(Convert.ToDouble(TaT) * Dr);

                                        for (int p = 0; p < N; p++)
                                        {
                                            // Each due date lies from the job's own
                                            // processing-plus-ready sum up to OmegaStar − 1; when
                                            // the two bounds are equal, Next returns that sum.
                                            DueDate[p] = rgen.Next(EarliestCompletion[p], OmegaStar);
                                        }

                                        // The row lists the instance's grid values in loop order:
                                        // N, K, Td, Mtf, Cdd, Dr.
                                        InstanceNo.WriteLine("Ins" + (j) + "  " + (N) + "  " + K + "  " + Td + "  " + Mtf + "  " + Cdd + "  " + Dr);
                                        System.IO.Directory.CreateDirectory(path + @"/Ins" + (j));
                                        // Each file in the instance folder holds one value per
                                        // line. Per-job files follow job index order, so line p of
                                        // every file describes the same job.
                                        StreamWriter sw = new StreamWriter(path + @"/Ins" + (j) + @"/earlypenalty.txt");
                                        for (int p = 0; p < N; p++)
                                            sw.WriteLine(Alpha[p]);
                                        sw.Close();
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/tardypenalty.txt");
                                        for (int p = 0; p < N; p++)
                                            sw.WriteLine(Gamma[p]);
                                        sw.Close();
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/tardypenalty.txt");
                                        for (int p = 0; p < N; p++)
                                            sw.WriteLine(Gamma[p]);
                                        sw.Close();
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/DelDates.txt");
                                        for (int p = 0; p < Td; p++)
                                            sw.WriteLine(d[p]);
                                        sw.Close();
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/DueDate.txt");
                                        for (int p = 0; p < N; p++)
                                            sw.WriteLine(DueDate[p]);
                                        sw.Close();
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/jobsize.txt");
                                        for (int p = 0; p < N; p++)
                                            sw.WriteLine(JobSize[p]);
                                        sw.Close();
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/ProcessingTime.txt");
                                        for (int p = 0; p < N; p++)
                                            sw.WriteLine(Delta[p]);
                                        sw.Close();
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/readytime.txt");
                                        for (int p = 0; p < N; p++)
                                            sw.WriteLine(Ready[p]);
                                        sw.Close();
                                        // param.txt holds, in order, the horizon TaT, the largest
                                        // processing time, K, N, Td and TPT.
                                        sw = new StreamWriter(path + @"/Ins" + (j) + @"/param.txt");
                                        sw.WriteLine(TaT);
                                        sw.WriteLine(Delta.Max());
                                        sw.WriteLine(K);
                                        sw.WriteLine(N);
                                        sw.WriteLine(Td);
                                        sw.WriteLine(TPT);
                                        sw.Close();
                                        path = @"Sets/Set" + (m + 1);
                                        j++;
                                    }
                                }

                            }
                        }
                    }
                    
                }
                // The set's index is closed only after all its instance rows have been written.
                InstanceNo.Close();
            }
        }
    }
}
