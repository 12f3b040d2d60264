/*
 * Groups public fields with no logic of their own: assignment and cost arrays, objective values,
 * feasibility flags and per-machine job lists.
 */
using System.Collections.Generic;

namespace VNS_timelimited_shortversion
{
    class Container
    { 
        public double[,,] Xijk;
        public bool gapfeasbility;
        public double bestobj;
        public List<int>[] bestallocation, allocationaftergap;
        public double gapobjective;
        public bool gap2feas;
        public double[,] cij;
        public bool improvement;
             }


}
