/*
 * Builds and solves a CPLEX mixed-integer model that places jobs on processors and into dated,
 * capacity-limited batches. Each job may only go on a processor whose entry in the jobs lists
 * holds it. Parameters are read from a folder of one-value-per-line files. Variables, constraint
 * rows, the weighted earliness-plus-tardiness objective and, if asked, an extra family of cuts are
 * then added, and the model is written to an LP file. Callers run SolveModel, read values through
 * the getters, and call EndModel last, since it frees the solver.
 */
namespace Model1TimeLimited
{
    using ILOG.Concert;
    using ILOG.CPLEX;
    using System;
    using System.Collections.Generic;
    using System.IO;

    internal class PartialModel
    {
        /// <summary>
        /// I, J and K count processors, jobs and batches; they come from lines three to five of
        /// param.txt, size every array below, and are read back by Program to label result rows.
        /// </summary>
        public int I;
        public int J;
        public int K;
        /// <summary>
        /// Per-job data of length J: ej and tj weight earliness and tardiness in the objective, dj
        /// is the due date, Pj the processing time, Vj the size counted against batch capacity and
        /// rj the ready time.
        /// </summary>
        private double[] ej;
        private double[] tj;
        private double[] dj;
        private double[] Pj;
        private double[] Vj;
        private double[] rj;
        /// <summary>
        /// Capacity of each batch: the sizes Vj of the jobs in one batch must sum to at most this.
        /// </summary>
        private double V;
        /// <summary>
        /// Date of batch k: a job in batch k must complete by it, and its earliness and tardiness
        /// are measured from it.
        /// </summary>
        private double[] deltaK;
        /// <summary>
        /// Big-M constant that switches ordering and batch-date rows off; it must exceed every gap
        /// those rows bridge, or feasible schedules are cut off.
        /// </summary>
        private double deltaS;
        private double maxp;
        private Cplex model;
        /// <summary>
        /// X[i,j,k] = 1 places job j on processor i in batch k; all triples exist, but the
        /// assignment, date and capacity rows use only those whose jobs[i] holds j.
        /// </summary>
        private INumVar[,,] Xijk;
        /// <summary>
        /// Y[j,l] orders a job pair; only entries with j &lt; l enter any row.
        /// </summary>
        private INumVar[,] Yjl;
        private INumVar[] Tj;
        private INumVar[] Ej;
        private INumVar[] Cj;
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
        private List<ICopyable> valid1;
        private List<ICopyable> valid2;
        private List<ICopyable> valid3;

        /// <summary>
        /// jobs[i] lists the jobs allowed on processor i; duration is the seconds already spent, so
        /// the limit is what remains of 3600 s (600 spent leaves 3000). The counts read first size
        /// the variable arrays, which every later builder reads, so the order of steps is fixed.
        /// </summary>
        public PartialModel(string path, List<int>[] jobs, double duration, bool val3)
        {
            this.InitializeParameters(path);
            this.model = new Cplex();
            this.model.SetParam(Cplex.Param.TimeLimit, 3600.0 - duration);
            // A relative gap tolerance of zero means Optimal is only reported once the incumbent
            // meets the best bound.
            this.model.SetParam(Cplex.Param.MIP.Tolerances.MIPGap, 0.0);
            this.Xijk = new INumVar[this.I, this.J, this.K];
            this.Yjl = new INumVar[this.J, this.J];
            this.Tj = new INumVar[this.J];
            this.Ej = new INumVar[this.J];
            this.Cj = new INumVar[this.J];
            for (int i = 0; i < this.I; i++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    for (int k = 0; k < this.K; k++)
                    {
                        this.Xijk[i, j, k] = this.model.NumVar(0.0, 1.0, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);
                    }
                    
                }
                
            }

            for (int j = 0; j < this.J; j++)
            {
                for (int l = 0; l < this.J; l++)
                {
                    this.Yjl[j, l] = this.model.NumVar(0.0, 1.0, NumVarType.Bool, "Y_" + j + "_" + l + "_");
                }
            }
            for (int j = 0; j < this.J; j++)
            {
                this.Cj[j] = this.model.NumVar(0.0, double.PositiveInfinity, NumVarType.Float, "C_" + j);
                this.Ej[j] = this.model.NumVar(0.0, double.PositiveInfinity, NumVarType.Float, "E_" + j);
                this.Tj[j] = this.model.NumVar(0.0, double.PositiveInfinity, NumVarType.Float, "T_" + j);
            }
            this.consAssignment = new List<ICopyable>();
            this.consTardGtzero = new List<ICopyable>();
            this.consTardDef = new List<ICopyable>();
            this.consvehicle = new List<ICopyable>();
            this.consprecedence = new List<ICopyable>();
            this.conscomplete1 = new List<ICopyable>();
            this.conscomplete2 = new List<ICopyable>();
            this.conscomplete3 = new List<ICopyable>();
            this.conscomplete4 = new List<ICopyable>();
            this.conscomplete5 = new List<ICopyable>();
            this.valid1 = new List<ICopyable>();
            this.valid2 = new List<ICopyable>();
            this.valid3 = new List<ICopyable>();
            this.CreateConstraints(jobs);
            this.CreateObjective();
            this.CreateValid3(val3);
            // The name is fixed and relative, so each new model overwrites the file left by the
            // one before.
            this.model.ExportModel("Partialmodel2mins.lp");
        }

        /// <summary>
        /// For each batch k, processor i and job j: if X[i,j,k] = 1, then rj + Pj plus the
        /// processing times of the other jobs on that processor and batch whose ready time is no
        /// earlier than rj must fit within deltaK[k]. Example: rj = 2, Pj = 3 and one such job with
        /// rl = 4, Pl = 5 gives 10, so deltaK[k] = 9 rules the placement out. These rows use X for
        /// every triple, not only the listed ones.
        /// </summary>
        private void CreateValid3(bool val3)
        {
            if (val3)
            {
                
                ILinearNumExpr expr;
                for (int k = 0; k < this.K; k++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        for (int j = 0; j < this.J; j++)
                        {
                            expr = this.model.LinearNumExpr();
                            expr.AddTerm(this.Xijk[i, j, k], (this.Pj[j] + this.rj[j]));
                            for (int l = 0; l < this.J; l++)
                            {
                                // Jobs with equal ready times count in each other's rows; the j !=
                                // l test keeps a job from adding its own Pj a second time.
                                if ((this.rj[l] >= this.rj[j]) && (j != l))
                                {
                                    expr.AddTerm(this.Xijk[i, l, k], this.Pj[l]);
                                }
                            }
                            this.valid3.Add(this.model.AddLe(expr, this.deltaK[k]));
                        }
                    }
                    
                }
                   
            }
        }

        public double GetGap()
        {
            return this.model.GetMIPRelativeGap();
        }

        /// <summary>
        /// The files are read line by line, one value per line, in the order fixed here; a line
        /// that is missing or short makes Parse throw. Each reader is closed after its file.
        /// </summary>
        private void InitializeParameters(string path)
        {
            // param.txt lines, in order: deltaS, maxp, I, J, K, V; Program reads the same file and
            // skips the first two.
            TextReader reader = new StreamReader(path + "/param.txt");

            string line = "";
            line = reader.ReadLine();
            this.deltaS = double.Parse(line);
            line = reader.ReadLine();
            this.maxp = double.Parse(line);
            line = reader.ReadLine();
            this.I = int.Parse(line);
            line = reader.ReadLine();
            this.J = int.Parse(line);
            line = reader.ReadLine();
            this.K = int.Parse(line);
            line = reader.ReadLine();
            this.V = double.Parse(line);

            this.Vj = new double[this.J];
            reader.Close();
            reader = new StreamReader(path + "/jobsize.txt");
            line = "";
            
            for(int j = 0; j < this.J; j++)
            {
                
                line = reader.ReadLine();
                this.Vj[j] = double.Parse(line);
            }


            this.rj = new double[this.J];
            reader.Close();
            reader = new StreamReader(path + "/readytime.txt");
            line = "";

            for (int j = 0; j < this.J; j++)
            {

                line = reader.ReadLine();
                this.rj[j] = double.Parse(line);
            }

            this.ej = new double[this.J];
            reader.Close();
            reader = new StreamReader(path + "/earlypenalty.txt");
            line = "";

            for (int j = 0; j < this.J; j++)
            {

                line = reader.ReadLine();
                this.ej[j] = double.Parse(line);
            }


            reader.Close();
            reader = new StreamReader(path + "/tardypenalty.txt");
            this.tj = new double[this.J];
            
            for (int j = 0; j < this.J; j++)
            {

                line = reader.ReadLine();
                this.tj[j] = double.Parse(line);
            }


            this.Pj = new double[this.J];
            reader.Close();
            reader = new StreamReader(path + "/ProcessingTime.txt");

            for (int j = 0; j < this.J; j++)
            {

                line = reader.ReadLine();
                this.Pj[j] = double.Parse(line);
            }
            reader.Close();

            // The next two readers are using declarations, so they are disposed when the method
            // returns rather than right after their loops.
            this.dj = new double[this.J];
            using TextReader reader2 = new StreamReader(path + "/DueDate.txt");
            
            for (int j = 0; j < this.J; j++)
            {

                line = reader2.ReadLine();
                this.dj[j] = double.Parse(line);
            }

            this.deltaK = new double[this.K];
            using TextReader reader3 = new StreamReader(path + "/DelDates.txt");
            
            // DelDates.txt must hold K lines.
            for (int k = 0; k < this.K; k++)
            {

                line = reader3.ReadLine();
                this.deltaK[k] = double.Parse(line);
            }

            
        }

        /// <summary>
        /// Adds the constraint families in turn. X terms enter only where jobs[i] holds j (the
        /// precedence rows aside), so a job can only go on a processor whose list holds it, while
        /// its batch stays free to change.
        /// </summary>
        private void CreateConstraints(List<int>[] jobs)
        {
            ILinearNumExpr expr;
            
            // Each job is placed exactly once over its allowed processors and all batches; a job
            // in no list leaves an empty sum, so its row reads 0 = 1 and the model is infeasible.
            for (int j = 0; j < this.J; j++)
            {
                expr = this.model.LinearNumExpr();
                for (int i = 0; i < this.I; i++)
                {
                    for (int k = 0; k < this.K; k++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(this.Xijk[i, j, k], 1.0);
                        }
                        
                    }
                }
                this.consAssignment.Add(this.model.AddEq(expr, 1.0));
            }

            // Tj >= deltaK[k] - dj for the job's batch; with Tj's lower bound of 0 this is max(0,
            // deltaK[k] - dj). Example: deltaK[k] = 10, dj = 7 gives Tj >= 3; dj = 12 gives Tj >=
            // 0.
            for (int j = 0; j < this.J; j++)
            {
                expr = this.model.LinearNumExpr();
                for (int i = 0; i < this.I; i++)
                {

                    for (int k = 0; k < this.K; k++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(this.Xijk[i, j, k], this.deltaK[k]);
                        }
                            
                        
                    }
                   
                }
                expr.AddTerm(this.Tj[j], -1.0);
                this.consTardDef.Add(this.model.AddLe(expr, this.dj[j]));
            }
            

            for (int k = 0; k < this.K; k++)
            {
                expr = this.model.LinearNumExpr();
                for (int j = 0; j < this.J; j++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(this.Xijk[i, j, k], this.Vj[j]);
                        }
                        
                    }
                }
                this.consvehicle.Add(this.model.AddLe(expr, this.V));
            }


            // For each pair j < l sharing processor i's list, the sum of job j's X over batches,
            // job l's X on every other processor, and Y[j,l] is at most 2. When j sits on i (its
            // sum is 1), Y[j,l] plus l's placements off i is at most 1.
            for (int j = 0; j < this.J-1; j++)
            {
                for (int l = j + 1; l < this.J; l++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(l))
                        {
                            expr = this.model.LinearNumExpr();
                            for (int k = 0; k < this.K; k++)
                            {
                                expr.AddTerm(this.Xijk[i, j, k], 1.0);
                            }
                            for (int k = 0; k < this.K; k++)
                            {
                                for (int h = 0; h < this.I; h++)
                                {
                                    if(h != i)
                                    {
                                        expr.AddTerm(this.Xijk[h, l, k], 1.0);
                                    }
                                        
                                }
                                
                            }
                            expr.AddTerm(this.Yjl[j, l], 1.0);
                            this.consprecedence.Add(this.model.AddLe(expr, 2.0));
                        }
                        
                    }
                }
                
            }


            // Rearranged: Cl >= Cj + Pl - deltaS*(3 - Y[j,l] - xj - xl), where xj and xl sum
            // X[i,j,k] and X[i,l,k] over k. With both jobs on i and Y[j,l] = 1 the bracket is 0,
            // so l completes at least Pl after j; each missing term loosens the row by deltaS.
            for (int j = 0; j < this.J - 1; j++)
            {
                for (int l = j + 1; l < this.J; l++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(l))
                        {
                            expr = this.model.LinearNumExpr();
                            expr.AddTerm(this.Cj[l], 1.0);
                            expr.AddTerm(this.Cj[j], -1.0);
                            expr.AddTerm(this.Yjl[j, l], -deltaS);
                            for (int k = 0; k < this.K; k++)
                            {
                                expr.AddTerm(this.Xijk[i, j, k], -deltaS);
                            }
                            for (int k = 0; k < this.K; k++)
                            {
                                expr.AddTerm(this.Xijk[i, l, k], -deltaS);
                            }
                            double rightside = -3.0 * deltaS + this.Pj[l];
                            this.conscomplete1.Add(this.model.AddGe(expr, rightside));
                        }
                        
                    }
                }
                
            }


            // Mirror row: Cj >= Cl + Pj - deltaS*(2 + Y[j,l] - xj - xl). With both jobs on i and
            // Y[j,l] = 0 it forces j after l, so together with the row above, Y picks which job of
            // the pair goes first.
            for (int j = 0; j < this.J - 1; j++)
            {
                for (int l = j + 1; l < this.J; l++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        if(jobs[i].Contains(j) && jobs[i].Contains(l))
                        {
                            expr = this.model.LinearNumExpr();
                            expr.AddTerm(this.Cj[j], 1.0);
                            expr.AddTerm(this.Cj[l], -1.0);
                            expr.AddTerm(this.Yjl[j, l], this.deltaS);
                            for (int k = 0; k < this.K; k++)
                            {
                                expr.AddTerm(this.Xijk[i, j, k], -deltaS);
                            }
                            for (int k = 0; k < this.K; k++)
                            {
                                expr.AddTerm(this.Xijk[i, l, k], -deltaS);
                            }
                            double rightside = -2.0 * deltaS + this.Pj[j];
                            this.conscomplete2.Add(this.model.AddGe(expr, rightside));
                        }
                        
                    }
                }
               
            }


            for (int j = 0; j < this.J; j++)
            {
                expr = this.model.LinearNumExpr();
                expr.AddTerm(this.Cj[j], 1.0);
                double rightside = (this.Pj[j] + this.rj[j]);
                this.conscomplete3.Add(this.model.AddGe(expr, rightside));
             
            }


            // Cj <= deltaK[k] when the job is in batch k; every other batch's row reads Cj <=
            // deltaK[k] + deltaS. Example: dates 5 and 20, job in the second batch with Cj = 15:
            // the first batch's row then needs deltaS >= 10.
            for (int k = 0; k < this.K; k++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    expr = this.model.LinearNumExpr();
                    expr.AddTerm(this.Cj[j], 1.0);
                    for (int i = 0; i < this.I; i++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(this.Xijk[i, j, k], deltaS);
                        }
                        
                    }
                    double rightside = this.deltaK[k] + deltaS;
                    this.conscomplete4.Add(this.model.AddLe(expr, rightside));
                }
               
            }


            // Ej >= deltaK[k] - Cj for the job's own batch, the wait from completion to the batch
            // date; other batches give Cj + Ej >= 0, which never binds. Example: deltaK[k] = 20,
            // Cj = 15 gives Ej >= 5.
            for (int k = 0; k < this.K; k++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    expr = this.model.LinearNumExpr();
                    expr.AddTerm(this.Cj[j], 1.0);
                    expr.AddTerm(this.Ej[j], 1.0);
                    for (int i = 0; i < this.I; i++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(this.Xijk[i, j, k], -this.deltaK[k]);
                        }
                        
                    }
                    this.conscomplete5.Add(this.model.AddGe(expr, 0.0));
                }
               
            }

            
        }

        /// <summary>
        /// Minimizes the sum of tj*Tj + ej*Ej. Tj and Ej are bounded only from below, so with
        /// positive weights the optimum sets each to the limit the rows above give.
        /// </summary>
        private void CreateObjective()
        {
            ILinearNumExpr expr = this.model.LinearNumExpr();
            for (int j = 0; j < this.J; j++)
            {
                expr.AddTerm(this.Tj[j], this.tj[j]);
                expr.AddTerm(this.Ej[j], this.ej[j]);
            }
            this.model.AddObjective(ObjectiveSense.Minimize, expr);
        }

        /// <summary>
        /// The getters below read the solution, so they only have values to read after a status of
        /// Optimal or Feasible.
        /// </summary>
        public Cplex.Status SolveModel()
        {
            this.model.Solve();
            Cplex.Status status = this.model.GetStatus();
            return status;
        }

        public double GetObjectiveValueofModel()
        {
            return this.model.GetObjValue();
        }
        public void EndModel()
        {
            this.model.End();
        }

        /// <summary>
        /// Copies solved X values for triples whose jobs[i] holds j; all other entries stay 0.
        /// </summary>
        internal double[,,] GetXijVariables(List<int>[] jobs)
        {
            double[,,] xij = new double[this.I, this.J, this.K];
            for (int i = 0; i < this.I; i++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    for (int k = 0; k < this.K; k++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            xij[i, j, k] = this.model.GetValue(this.Xijk[i, j, k]);
                        }
                        
                    }
                }
            }
            return xij;
        }

        /// <summary>
        /// Yjl[j,l] = 1  job j is sequenced before job l
        /// </summary>
        internal double[,] GetYjlVariables(List<int>[] jobs)
        {
            // Only pairs j < l that share a list are read; the lower triangle and all other pairs
            // stay 0.
            double[,] yjl = new double[this.J, this.J];
            for (int i = 0; i < this.I; i++)
            {
                for (int j = 0; j < this.J - 1; j++)
                {
                    for (int l = j + 1; l < this.J; l++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(l))
                        {
                            yjl[j, l] = this.model.GetValue(this.Yjl[j, l]);
                        }
                        
                    }
                }
            }
            return yjl;
        }
        /// <summary>
        /// Cj is the completion time of job j
        /// </summary>
        internal double[] GetCompletionTimes()
        {
            double[] times = new double[this.J];
            for (int j = 0; j < this.J; j++)
            {
                times[j] = this.model.GetValue(this.Cj[j]);
            }
            return times;
        }

       
        /// <summary>
        /// Best bound from the search, a lower limit on the objective of this minimization; it
        /// equals the objective once the gap is closed.
        /// </summary>
        public double GetBestObj()
        {
            return this.model.GetBestObjValue();
        }
    }
}
