using System;
using System.IO;

namespace VNS_timelimited_shortversion
{
  class Job
    {
        public double readytime, processingtime, jobsize, earlypenalty, tardypenalty, duedate;
        public string jobname;

        public Job()
        {

        }
        /// <summary>
        /// Builds J jobs named by index, then fills one field from each of six files in the folder,
        /// one number per line in job order. A file with fewer than J lines makes Parse fail on
        /// null. Parsing follows the current culture. Each reader is closed after its file.
        /// </summary>
        public Job[] jobarraycreation(int J, string path)
        {
            Job[] jobdata = new Job[J];
            
            for (int i = 0; i < J; i++)
            {
                Job temporary = new Job();
                temporary.jobname = i.ToString();
                jobdata[i] = temporary;

            }
            TextReader tr = new StreamReader(path + "/jobsize.txt");
            string input = "";

            for (int i = 0; i < J; i++)
            {
                input = tr.ReadLine();
                jobdata[i].jobsize = Double.Parse(input);

            }
            tr.Close();
            tr = new StreamReader(path + "/readytime.txt");
            for (int i = 0; i < J; i++)
            {
                input = tr.ReadLine();
                jobdata[i].readytime = Double.Parse(input);
            }

            tr.Close();
            tr = new StreamReader(path + "/earlypenalty.txt");
            for (int i = 0; i < J; i++)
            {
                input = tr.ReadLine();
                jobdata[i].earlypenalty = Double.Parse(input);
            }
            tr.Close();
            tr = new StreamReader(path + "/tardypenalty.txt");
            for (int i = 0; i < J; i++)
            {
                input = tr.ReadLine();
                jobdata[i].tardypenalty = Double.Parse(input);
            }
            tr.Close();
            tr = new StreamReader(path + "/ProcessingTime.txt");
            for (int i = 0; i < J; i++)
            {
                input = tr.ReadLine();
                jobdata[i].processingtime = Double.Parse(input);
            }
            tr.Close();
            tr = new StreamReader(path + "/DueDate.txt");
            for (int i = 0; i < J; i++)
            {
                input = tr.ReadLine();
                jobdata[i].duedate = Double.Parse(input);
            }
            tr.Close();

            return jobdata;

        }
    }
}
