/*
 * Holds one job's processing time, ready time, and a name made from the given number as a decimal
 * string.
 */
namespace CreateParameters
{
    class Job
    {
        public int readytime, processingtime;
        public string jobname;

        public Job()
        {

        }
        public Job(int pj, int rj, int name)
        {
            processingtime = pj;
            readytime = rj;
            jobname = name.ToString();

        }
    }
    

}
