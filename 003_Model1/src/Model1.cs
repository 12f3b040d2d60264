/*
 * Builds and solves, with CPLEX, a mixed-integer model that puts each job on one vehicle and one
 * batch k with date deltaK[k], orders jobs that share a vehicle, and minimises weighted tardiness
 * and earliness against due dates. The constructor does the setup in a fixed order, because each
 * step uses arrays filled by the one before: it reads the instance files, creates the X, Y, C, E
 * and T variables, adds the constraints and the objective, sets branching priorities and writes an
 * LP file. Callers then call SolveModel, read values or bounds through the getters, and call
 * EndModel last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.Concert;
using ILOG.CPLEX;

namespace Model1
{
    /// <summary>
    /// Holds one instance's data and its CPLEX model; Program creates one object per instance and
    /// ends it with EndModel.
    /// </summary>
    class Model1
    {
        /// <summary>
        /// Counts read from param.txt; they size every data array and variable grid, and Program
        /// reads them to loop over results.
        /// </summary>
        public int VehicleCount;
        public int JobCount;
        public int BatchCount;

        /// <summary>
        /// Per-job data indexed by job: ej and tj weigh earliness and tardiness in the objective,
        /// dj is the due date, Pj the processing time, Vj the size counted against capacity V, and
        /// rj the ready time.
        /// </summary>
        private double[] ej;
        private double[] tj;
        private double[] dj;
        private double[] Pj;
        private double[] Vj;
        private double[] rj;
        private double V;
        /// <summary>
        /// Date of batch k; a job sent in batch k is compared with deltaK[k] for both tardiness and
        /// earliness.
        /// </summary>
        private double[] deltaK;
        /// <summary>
        /// Large constant used to switch rows off: each unmet condition loosens a bound by deltaS,
        /// so the rows read correctly only if deltaS exceeds any gap between completion times and
        /// batch dates.
        /// </summary>
        private double deltaS;
        private double maxp;

        private Cplex model;
        /// <summary>
        /// Xijk[i, l, k] is 1 when job l goes on vehicle i in batch k; Yjl[j, l] with j &lt; l is 1
        /// when j precedes l on a shared vehicle; Cj, Ej and Tj hold completion time, earliness and
        /// tardiness per job.
        /// </summary>
        private INumVar[, ,] Xijk;
        private INumVar[,] Yjl;
        private INumVar[] Tj;
        private INumVar[] Ej;
        private INumVar[] Cj;

        /// <summary>
        /// Each list keeps the constraint handles of one family, in the order they were added.
        /// </summary>
        private List<ICopyable> consAssignment;
        private List<ICopyable> consTardGtzero;
        private List<ICopyable> consTardDef;
        private List<ICopyable> consvehicle;
        private List<ICopyable> consprecedence;
        private List<ICopyable> conscomplete1;
        private List<ICopyable> conscomplete2;
        private List<ICopyable> conscomplete3;
        private List<ICopyable> conscomplete4;
        private List<ICopyable> conscomplete5;

        /// <summary>
        /// valid2 and valid3 receive the optional cuts from CreateValid2, CreateValid3 and
        /// CreateValid3_2; CreateValid3 and CreateValid3_2 both write to valid3.
        /// </summary>
        private List<ICopyable> valid1;
        private List<ICopyable> valid2;
        private List<ICopyable> valid3;

        /// <summary>
        /// v4 and v5 choose which variables get branching priority; see SetVariablesPriorities.
        /// </summary>
        public Model1(string path, bool v1, bool v2, bool v3, bool v4, bool v5)
        {
            // Must run first: the counts and data it fills size and bound every variable below.
            InitializeParameters(path);
            model = new Cplex();
            // Solve stops after 3600 seconds, and a relative MIP gap of 0 means CPLEX ends before
            // then only on proven optimality.
            model.SetParam(Cplex.Param.TimeLimit, 3600);
             model.SetParam(Cplex.Param.MIP.Tolerances.MIPGap, 0);
            Xijk = new INumVar[VehicleCount, JobCount, BatchCount];
            Yjl = new INumVar[JobCount, JobCount];
            Tj = new INumVar[JobCount];
            Ej = new INumVar[JobCount];
            Cj = new INumVar[JobCount];

            for (int i = 0; i < VehicleCount; i++)
            {
                for (int l = 0; l < JobCount; l++)
                {
                    // With Pj[l] = 4, rj[l] = 3 and deltaK = {5, 8}, batch 0 gets upper bound 0
                    // because 7 > 5, and batch 1 gets bound 1; if no batch passes, job l cannot
                    // meet its assignment row and the model is infeasible.
                    for (int k = 0; k < BatchCount; k++)
                    {
                        // A date is only allowed if the job can be ready and processed by then;
                        // the other cells are created with upper bound 0, so every [i, l, k] exists.
                        Xijk[i, l, k] = model.NumVar(0, Pj[l] + rj[l] <= deltaK[k] ? 1 : 0, NumVarType.Bool, "X_" + i + "_" + l + "_" + k);

                    }
                }
            }

            for (int j = 0; j < JobCount; j++)
            {
                for (int l = 0; l < JobCount; l++)
                {
                    // All JobCount by JobCount cells are created, but only cells with j < l take
                    // part in constraints, priorities and GetYjlVariables.
                    Yjl[j, l] = model.NumVar(0, 1, NumVarType.Bool, "Y_" + j + "_" + l + "_");
                }
            }

            for (int j = 0; j < JobCount; j++)
            {
                // With the lower bound 0, T and E end up at the positive part of lateness and
                // earliness: the constraints push them up and the nonnegative objective weights
                // pull them down.
                Cj[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, "C_" + j + "");
                Ej[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, "E_" + j + "");
                Tj[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, "T_" + j + "");
            }

            consAssignment = new List<ICopyable>();
            consTardGtzero = new List<ICopyable>();
            consTardDef = new List<ICopyable>();
            consvehicle = new List<ICopyable>();
            consprecedence = new List<ICopyable>();
            conscomplete1 = new List<ICopyable>();
            conscomplete2 = new List<ICopyable>();
            conscomplete3 = new List<ICopyable>();
            conscomplete4 = new List<ICopyable>();
            conscomplete5 = new List<ICopyable>();

            valid1 = new List<ICopyable>();
            valid2 = new List<ICopyable>();
            valid3 = new List<ICopyable>();

            // Needs all variables above; the objective only adds cost terms on T and E.
            CreateConstraints();

            CreateObjective();
            SetVariablesPriorities(v4, v5);
            // Writes Model1.lp to the working directory, overwriting it for each instance built in
            // the same run.
            model.ExportModel("Model1.lp");

        }

        /// <summary>
        /// Gives priority 2 either to every X cell or to the Y cells with j &lt; l, so CPLEX
        /// branches on that set before variables without a priority; if both flags are set, only X
        /// is raised, and if neither is set, nothing changes.
        /// </summary>
        private void SetVariablesPriorities(bool val4, bool val5)
        {
            if(val4==true)
            {
                for (int i = 0; i < VehicleCount; i++)
                {

                    for (int j = 0; j < JobCount; j++)
                    {
                        for (int k = 0; k < BatchCount; k++)
                        {

                            model.SetPriority(Xijk[i, j, k], 2);

                        }
                    }

                }
            }
            else if(val5==true)
            {
                for (int j = 0; j < JobCount-1; j++)
                {

                    for (int l = j+1; l < JobCount; l++)
                    {

                        model.SetPriority(Yjl[j, l], 2);

                    }

                }
            }

        }

        /// <summary>
        /// Files are read line by line with no count check, so each must hold at least the number
        /// of values its count requires. Each reader is closed when the method returns.
        /// </summary>
        private void InitializeParameters(string path)
        {
            using System.IO.TextReader fileI = new System.IO.StreamReader(path + "/param.txt");
            string line = "";
            // param.txt lines in order: deltaS, maxp, vehicle count, job count, batch count,
            // capacity V; lines after the sixth are ignored.
            line = fileI.ReadLine();
            // double.Parse and int.Parse use the current culture, so number formats in the files
            // must match it.
            deltaS = double.Parse(line);
            line = fileI.ReadLine();
            maxp = double.Parse(line);
            line = fileI.ReadLine();
            VehicleCount = int.Parse(line);
            line = fileI.ReadLine();
            JobCount = int.Parse(line);
            line = fileI.ReadLine();
            BatchCount = int.Parse(line);
            line = fileI.ReadLine();
            V = double.Parse(line);
            // Per-job files follow, one value per line in job order; the arrays can only be sized
            // here, after JobCount is read.
            Vj = new double[JobCount];
            using System.IO.TextReader fileVj = new System.IO.StreamReader(path + "/jobsize.txt");
            line = "";
            for (int j = 0; j < JobCount; j++)
            {
                line = fileVj.ReadLine();
                Vj[j] = double.Parse(line);
            }

            rj = new double[JobCount];
            using System.IO.TextReader filerj = new System.IO.StreamReader(path + "/readytime.txt");
            line = "";
            for (int j = 0; j < JobCount; j++)
            {
                line = filerj.ReadLine();
                rj[j] = double.Parse(line);
            }

            ej = new double[JobCount];
            using System.IO.TextReader fileej = new System.IO.StreamReader(path + "/earlypenalty.txt");
            line = "";
            for (int j = 0; j < JobCount; j++)
            {
                line = fileej.ReadLine();
                ej[j] = double.Parse(line);
            }

            using System.IO.TextReader filetj = new System.IO.StreamReader(path + "/tardypenalty.txt");
            tj = new double[JobCount];
            for (int j = 0; j < JobCount; j++)
            {
                line = filetj.ReadLine();
                tj[j] = double.Parse(line);
            }

            Pj = new double[JobCount];
            using System.IO.TextReader filepj = new System.IO.StreamReader(path + "/ProcessingTime.txt");
            for (int j = 0; j < JobCount; j++)
            {
                line = filepj.ReadLine();
                Pj[j] = double.Parse(line);
            }
            dj = new double[JobCount];
            using System.IO.TextReader filedj = new System.IO.StreamReader(path + "/DueDate.txt");
            for (int i = 0; i < JobCount; i++)
            {
                line = filedj.ReadLine();
                dj[i] = double.Parse(line);
            }
            // DelDates.txt holds one date per batch in batch order, so line k+1 becomes deltaK[k].
            deltaK = new double[BatchCount];
            using System.IO.TextReader filedeltaK = new System.IO.StreamReader(path + "/DelDates.txt");
            for (int i = 0; i < BatchCount; i++)
            {
                line = filedeltaK.ReadLine();
                deltaK[i] = double.Parse(line);

            }

        }

        /// <summary>
        /// Adds each constraint family in turn; the X, Y, C, E and T variables must already exist.
        /// </summary>
        private void CreateConstraints()
        {
            ILinearNumExpr expr;

            // Each job lands in exactly one (vehicle, batch) cell.
            for (int j = 0; j < JobCount; j++)
            {
                expr = model.LinearNumExpr();
                for (int i = 0; i < VehicleCount; i++)
                {
                    for (int k = 0; k < BatchCount; k++)
                    {
                        expr.AddTerm(Xijk[i, j, k], 1);
                    }
                }
                consAssignment.Add(model.AddEq(expr, 1));
            }

            // Gives Tj >= (delivery date of j) - dj; with batch date 20 and due date 15 this
            // forces Tj >= 5, while an early delivery leaves only Tj >= 0.
            for (int j = 0; j < JobCount; j++)
            {
                expr = model.LinearNumExpr();
                for (int i = 0; i < VehicleCount; i++)
                {
                    for (int k = 0; k < BatchCount; k++)
                    {

                        expr.AddTerm(Xijk[i, j, k], deltaK[k]);
                    }


                }
                expr.AddTerm(Tj[j], -1);
                consTardDef.Add(model.AddLe(expr, dj[j]));
            }

            // Per batch, the sizes Vj of all jobs in it, summed over every vehicle together, may
            // not exceed V.
            for (int k = 0; k < BatchCount; k++)
            {
                expr = model.LinearNumExpr();
                for (int j = 0; j < JobCount; j++)
                {
                    for (int i = 0; i < VehicleCount; i++)
                    {

                        expr.AddTerm(Xijk[i, j, k], Vj[j]);
                    }

                }
                consvehicle.Add(model.AddLe(expr, V));
            }

            // For j < l and vehicle i: if j is on i and l is on another vehicle, the first two
            // sums reach 2 and force Y[j, l] to 0, so Y[j, l] can be 1 only when j and l share a
            // vehicle.
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    for (int i = 0; i < VehicleCount; i++)
                    {
                        expr = model.LinearNumExpr();
                        for (int k = 0; k < BatchCount; k++)
                        {
                            expr.AddTerm(Xijk[i, j, k], 1);
                        }
                        for (int k = 0; k < BatchCount; k++)
                        {
                            for (int i2 = 0; i2 < VehicleCount; i2++)
                            {
                                if (i2 != i)
                                    expr.AddTerm(Xijk[i2, l, k], 1);
                            }
                        }
                        expr.AddTerm(Yjl[j, l], 1);
                        consprecedence.Add(model.AddLe(expr, 2));
                    }

                }
            }

            // Reads C[l] >= C[j] + Pj[l] - deltaS * (3 - Y[j, l] - sum X[i, j, *] - sum X[i, l,
            // *]); only when both jobs ride vehicle i and Y is 1 does the bracket reach 0, so l
            // ends at least Pj[l] after j; each missing condition lowers the bound by deltaS.
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    for (int i = 0; i < VehicleCount; i++)
                    {
                        expr = model.LinearNumExpr();
                        expr.AddTerm(Cj[l], 1);
                        expr.AddTerm(Cj[j], -1);
                        expr.AddTerm(Yjl[j, l], -deltaS);
                        for (int k = 0; k < BatchCount; k++)
                        {
                            expr.AddTerm(Xijk[i, j, k], -deltaS);
                        }
                        for (int k2 = 0; k2 < BatchCount; k2++)
                        {
                            expr.AddTerm(Xijk[i, l, k2], -deltaS);
                        }
                        double val = -3 * deltaS + Pj[l];
                        conscomplete1.Add(model.AddGe(expr, val));
                    }
                }

            }


            // Mirror row: C[j] >= C[l] + Pj[j] - deltaS * (2 + Y - sum X[i, j, *] - sum X[i, l,
            // *]), which binds only when both jobs are on i and Y is 0, so then j follows l; with
            // the block above, two jobs on one vehicle never overlap.
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    for (int i = 0; i < VehicleCount; i++)
                    {
                        expr = model.LinearNumExpr();
                        expr.AddTerm(Cj[j], 1);
                        expr.AddTerm(Cj[l], -1);
                        expr.AddTerm(Yjl[j, l], deltaS);
                        for (int k = 0; k < BatchCount; k++)
                        {
                            expr.AddTerm(Xijk[i, j, k], -deltaS);
                        }
                        for (int k2 = 0; k2 < BatchCount; k2++)
                        {
                            expr.AddTerm(Xijk[i, l, k2], -deltaS);
                        }
                        double val = -2 * deltaS + Pj[j];
                        conscomplete2.Add(model.AddGe(expr, val));
                    }
                }

            }

            // No job completes before its ready time plus its processing time.
            for (int j = 0; j < JobCount; j++)
            {
                expr = model.LinearNumExpr();
                expr.AddTerm(Cj[j], 1);
                double val = Pj[j] + rj[j];
                conscomplete3.Add(model.AddGe(expr, val));
            }


            // If j is in batch k on any vehicle, C[j] <= deltaK[k]; otherwise the bound becomes
            // deltaK[k] + deltaS and stops binding; with deltaK[k] = 20, only the batch carrying j
            // caps C[j] at 20.
            for (int k = 0; k < BatchCount; k++)
            {
                for (int j = 0; j < JobCount; j++)
                {
                    expr = model.LinearNumExpr();
                    expr.AddTerm(Cj[j], 1);
                    for (int i = 0; i < VehicleCount; i++)
                    {
                        expr.AddTerm(Xijk[i, j, k], deltaS);
                    }
                    double val = deltaK[k] + deltaS;
                    conscomplete4.Add(model.AddLe(expr, val));
                }
            }

            // Ej >= deltaK[k] - C[j] for the batch carrying j, the time a finished job waits for
            // delivery; for other batches the row reads Ej >= -C[j], which the bound Ej >= 0
            // already covers.
            for (int k = 0; k < BatchCount; k++)
            {
                for (int j = 0; j < JobCount; j++)
                {
                    expr = model.LinearNumExpr();
                    expr.AddTerm(Cj[j], 1);
                    expr.AddTerm(Ej[j], 1);
                    for (int i = 0; i < VehicleCount; i++)
                    {
                        expr.AddTerm(Xijk[i, j, k], -deltaK[k]);
                    }
                    conscomplete5.Add(model.AddGe(expr, 0));
                }
            }




        }

        /// <summary>
        /// When the flag is set, for each vehicle i and batch k, the processing times of jobs on i
        /// in batches 0 to k must fit between the smallest ready time of all jobs and deltaK[k];
        /// Enumerable.Min throws on an empty array, so JobCount must be at least 1.
        /// </summary>
        private void CreateValid2(bool val2)
        {
            if(val2==true)
            {
                ILinearNumExpr expr;
                for (int i = 0; i < VehicleCount; i++)
                {
                    for (int k = 0; k < BatchCount; k++)
                    {
                        expr = model.LinearNumExpr();
                        for (int j = 0; j < JobCount; j++)
                        {
                            for (int k2 = 0; k2 <= k; k2++)
                            {
                                expr.AddTerm(Xijk[i, j, k2], Pj[j]);
                            }


                        }
                        valid2.Add(model.AddLe(expr, deltaK[k] - rj.Min()));
                    }

                }
            }
            
        }

        /// <summary>
        /// When X[i, j, k] is 1, the row reads rj + Pj plus the processing of every other job on i
        /// with ready time no earlier than rj (ties included) sent by batch k, at most deltaK[k];
        /// when X is 0, it still caps that sum at deltaK[k].
        /// </summary>
        private void CreateValid3(bool val3)
        {
            if (val3 == true)
            {
                ILinearNumExpr expr;
                for (int k = 0; k < BatchCount; k++)
                {
                    for (int i = 0; i < VehicleCount; i++)
                    {
                        for (int j = 0; j < JobCount; j++)
                        {
                            expr = model.LinearNumExpr();
                            expr.AddTerm(Xijk[i, j, k], Pj[j] + rj[j]);
                            for (int j2 = 0; j2 < JobCount; j2++)
                            {
                                if (rj[j2] >= rj[j])
                                {
                                    if (j!=j2)
{
                                        for (int k2 = 0; k2 <= k; k2++)
                                        {
                                            expr.AddTerm(Xijk[i, j2, k2], Pj[j2]);
                                        }
                                    }
                                    

                                }
                            }

                            valid3.Add(model.AddLe(expr, deltaK[k]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rows as CreateValid3, but only for the VehicleCount jobs with the smallest ready
        /// times, so it adds BatchCount * VehicleCount * VehicleCount rows instead of BatchCount *
        /// VehicleCount * JobCount.
        /// </summary>
        private void CreateValid3_2(bool val4)
        {
            if (val4 == true)
            {
                List<int> jobids = getjobswithminreadytime(VehicleCount);
                ILinearNumExpr expr;
                for (int k = 0; k < BatchCount; k++)
                {
                    for (int i = 0; i < VehicleCount; i++)
                    {
                        foreach (int j in jobids)
                        {
                            expr = model.LinearNumExpr();
                            expr.AddTerm(Xijk[i, j, k], Pj[j] + rj[j]);
                            for (int j2 = 0; j2 < JobCount; j2++)
                            {
                                if (rj[j2] >= rj[j])
                                {
                                    if (j != j2)
                                    {
                                        for (int k2 = 0; k2 <= k; k2++)
                                        {
                                            expr.AddTerm(Xijk[i, j2, k2], Pj[j2]);
                                        }
                                    }


                                }
                            }

                            valid3.Add(model.AddLe(expr, deltaK[k]));
                        }



                    }
                }
            }
        }

        /// <summary>
        /// Returns job indexes in ascending ready time, for example rj = {5, 1, 3} with a request
        /// of 2 gives {1, 2}; SortedList keys must be unique, so equal ready times make Add throw,
        /// and a request above JobCount makes Values[i] throw.
        /// </summary>
        private List<int> getjobswithminreadytime(int numberofjobstoadd)
        {
            List<int> jobidstoadd = new List<int>();
            SortedList<double, int> sortedrj = new SortedList<double, int>();
            for (int j = 0; j < JobCount; j++)
            {
                sortedrj.Add(rj[j], j);
            }
            for (int i = 0; i < numberofjobstoadd; i++)
            {
                jobidstoadd.Add(sortedrj.Values[i]);
            }
            return jobidstoadd;
        }

        /// <summary>
        /// Minimises the sum of tj[j]*Tj + ej[j]*Ej over all jobs; C, X and Y carry no cost of
        /// their own.
        /// </summary>
        private void CreateObjective()
        {
            ILinearNumExpr expr = model.LinearNumExpr();
            for (int j = 0; j < JobCount; j++)
            {
                expr.AddTerm(Tj[j], tj[j]);
                expr.AddTerm(Ej[j], ej[j]);
            }
            model.AddObjective(ObjectiveSense.Minimize, expr);
        }

        /// <summary>
        /// The bool returned by Solve is dropped; the caller uses the status to decide which
        /// getters it may call, since values and the objective need a solution.
        /// </summary>
        public Cplex.Status SolveModel()
        {
            model.Solve();
            Cplex.Status result = model.GetStatus();
            return result;
        }

        /// <summary>
        /// Objective of the best integer solution found; throws when there is none.
        /// </summary>
        public double GetObjectiveValueofModel()
        {
            return model.GetObjValue();
        }

        /// <summary>
        /// Frees the solver's native resources; no other member may be called afterwards.
        /// </summary>
        public void EndModel()
        {
            model.End();
        }


        /// <summary>
        /// Reads every X cell; a cell pruned in the constructor reads 0. This fails unless a
        /// solution exists.
        /// </summary>
        internal double[, ,] GetXijVariables()
        {
            double[, ,] Xij = new double[VehicleCount, JobCount, BatchCount];
            for (int i = 0; i < VehicleCount; i++)
            {
                for (int j = 0; j < JobCount; j++)
                {
                    for (int k = 0; k < BatchCount; k++)
                    {
                        Xij[i, j, k] = model.GetValue(Xijk[i, j, k]);
                    }
                }
            }
            return Xij;
        }

        /// <summary>
        /// Only cells with j &lt; l are read; every other cell of the returned array stays 0.
        /// </summary>
        internal double[,] GetYjlVariables()
        {
            double[,] Yjl = new double[JobCount, JobCount];
            for (int j = 0; j < JobCount-1; j++)
            {
                for (int l = j+1; l < JobCount; l++)
                {
                   
                        Yjl[j, l] = model.GetValue(this.Yjl[j,l]);
                    
                }
            }
            return Yjl;
        }

        /// <summary>
        /// Completion time per job from the current solution, indexed by job.
        /// </summary>
        internal double[] GetCompletionTimes()
        {
            double[] Ci = new double[JobCount];
            for (int j = 0; j < JobCount; j++)
            {
                Ci[j] = model.GetValue(Cj[j]);
            }
            return Ci;
        }



        /// <summary>
        /// Best bound proven by the search; it equals the objective when the gap closes.
        /// </summary>
        public double GetBestObj()
        {
           return model.GetBestObjValue();
        }

        /// <summary>
        /// Relative gap between the best integer value and the best bound.
        /// </summary>
        public double GetGap()
        {
            return model.GetMIPRelativeGap();
        }
    }
}
