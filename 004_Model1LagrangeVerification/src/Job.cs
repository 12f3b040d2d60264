/*
 * Reads one instance's ready times and processing times and splits its jobs among NC groups with a
 * greedy rule; Program turns the result into the job lists it passes to Model1. heuristic sorts
 * the jobs by ready time, latest first. It then hands each job in turn to the group with the
 * smallest summed processing time so far and records that group in assignment. Each Job keeps its
 * original line index in jobname, so the caller can map jobs back to file order after the sort.
 */
using System;
using System.Linq;

namespace Model1LagrangeVerification
{
    class Job
    {
        public double readytime;
        public double processingtime;
        public string jobname;
        /// <summary>
        /// Index of the group heuristic placed this job in; stays 0 until heuristic sets it.
        /// </summary>
        public int assignment;
     

        public Job()
        {

        }
        public Job(double pj, double rj, int name)
        {
            processingtime = pj;
            readytime = rj;
            jobname = name.ToString();

        }

        public Job(string path)
        {
            heuristic(path);
        }
        public Job[] heuristic(string path)

        {
            // param.txt is read by position: the first two lines are skipped, the third gives the
            // group count NC and the fourth the job count N. readytime.txt and ProcessingTime.txt
            // need at least N lines each, one number per line.
            System.IO.TextReader tr = new System.IO.StreamReader(path+"/param.txt");
            string line = "";
            line = tr.ReadLine();
            line = tr.ReadLine();
            line = tr.ReadLine();
            int NC = int.Parse(line);
            line = tr.ReadLine();
            int N = int.Parse(line);
            line = tr.ReadLine();
            int K = int.Parse(line);
            line = tr.ReadLine();
            

            double[] rj = new double[N];
            tr.Close();
            tr = new System.IO.StreamReader(path + "/readytime.txt");
            line = "";
            for (int i = 0; i < N; i++)
            {
                line = tr.ReadLine();
                rj[i] = double.Parse(line);
            }

           double[] Pj = new double[N];
            tr.Close();
            tr = new System.IO.StreamReader(path + "/ProcessingTime.txt");
            for (int i = 0; i < N; i++)
            {
                line = tr.ReadLine();
                Pj[i] = double.Parse(line);
            }
            tr.Close();

            Job[] jobs = new Job[N];


            for (int i = 0; i < N; i++)
            {
                jobs[i] = new Job(Pj[i], rj[i], i);
            }
            //to sort the ready times in descending order
            for (int i = 0; i < N; i++)
            {
                for (int j = i + 1; j < N; j++)
                {
                    // After pass i, jobs[i] holds the largest remaining ready time; for example,
                    // ready times 2,5,3 become 5,3,2.
                    if (jobs[i].readytime < jobs[j].readytime)
                    {
                        Job temp = jobs[i];
                        jobs[i] = jobs[j];
                        jobs[j] = temp;
                    }

                }
            }

            double[] h = new double[NC];
            double[] c = new double[NC];

            // The first sorted job seeds group 0, so at least one job and one group are expected.
            h[0] = jobs[0].processingtime;
            c[0] = jobs[0].processingtime + jobs[0].readytime;
            jobs[0].assignment = 0;
            for (int i = 1; i < N; i++)
            {

                // Array.IndexOf returns the first group with the least load, so ties go to the
                // lower index. For example, with NC=2 and sorted processing times 3,2,4, h starts
                // as [3,0]; job 1 goes to group 1 (h=[3,2]), then job 2 goes to group 1 again
                // (h=[3,6]).
                double min = h.Min();
                int sel = Array.IndexOf(h, min);
                jobs[i].assignment = sel;
                if (c[sel] < h[sel] + jobs[i].processingtime + jobs[i].readytime)
                {
                    c[sel] = h[sel] + jobs[i].processingtime + jobs[i].readytime;
                }
                h[sel] = h[sel] + jobs[i].processingtime;



            }
            return jobs;

        }
    }
}
