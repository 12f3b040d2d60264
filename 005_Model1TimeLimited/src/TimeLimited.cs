/*
 * Builds and solves the unrestricted CPLEX model of the same scheduling problem: every job may go
 * on any processor in any batch. Parameters come from the same files, in the same order, as in
 * PartialModel. The constructor creates variables, constraint rows and the
 * earliness-plus-tardiness objective, caps the solve at 3600 seconds and writes an LP file.
 * Program solves it and reads X through GetXijVariables to build the processor lists for the
 * second stage, then ends it.
 */
namespace Model1TimeLimited
{
    using ILOG.Concert;
    using ILOG.CPLEX;
    using System.Collections.Generic;
    using System.IO;

    internal class TimeLimited
    {
        /// <summary>
        /// Counts of processors, jobs and batches from param.txt; public so Program can size its
        /// loops and label rows.
        /// </summary>
        public int I;
        public int J;
        public int K;
        /// <summary>
        /// Per-job data of length J: ej and tj weight earliness and tardiness, dj is the due date,
        /// Pj the processing time, Vj the size counted against batch capacity and rj the ready
        /// time.
        /// </summary>
        private double[] ej;
        private double[] tj;
        private double[] dj;
        private double[] Pj;
        private double[] Vj;
        private double[] rj;
        private double V;
        /// <summary>
        /// deltaK holds one date per batch; deltaS is the big-M that loosens ordering and
        /// batch-date rows and must exceed every gap those rows bridge.
        /// </summary>
        private double[] deltaK;
        private double deltaS;
        private double maxp;
        private Cplex model;
        private INumVar[,,] Xijk;
        /// <summary>
        /// Per-processor job-pair binaries that appear only in the precedence rows.
        /// </summary>
        private INumVar[,,] Yijkl;
        /// <summary>
        /// Y[j,l] = 1 sets job j before job l on a shared processor; only entries with j &lt; l are
        /// used.
        /// </summary>
        private INumVar[,] Yjl;
        /// <summary>
        /// Tardiness and earliness per job, bounded below by 0 and pushed down by the objective.
        /// </summary>
        private INumVar[] Tj;
        private INumVar[] Ej;
        private INumVar[] Cj;
        private INumVar[] Zij;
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

        public TimeLimited(string path)
        {
            this.InitializeParameters(path);
            this.model = new Cplex();
            // No gap tolerance is set, so CPLEX's default applies, unlike PartialModel, which sets
            // it to 0.
            this.model.SetParam(Cplex.Param.TimeLimit, 3600.0);
            this.Xijk = new INumVar[this.I, this.J, this.K];
            this.Yijkl = new INumVar[this.I, this.J, this.J];
            this.Yjl = new INumVar[this.J, this.J];
            this.Tj = new INumVar[this.J];
            this.Ej = new INumVar[this.J];
            this.Cj = new INumVar[this.J];
            this.Zij = new INumVar[this.I];
            for (int i = 0; i < this.I; i++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    for (int k = 0; k < this.K; k++)
                    {
                        this.Xijk[i, j, k] = this.model.NumVar(0.0, 1.0, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);
                    }
                    
                }
                this.Zij[i] = this.model.NumVar(0, J, NumVarType.Int, "z_" + i);
            }
            for (int i = 0; i < this.I; i++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    for (int l = 0; l < this.J; l++)
                    {
                        this.Yijkl[i, j, l] = this.model.NumVar(0.0, 1.0, NumVarType.Bool, "Y_" + i + "_" + j + "_" + l + "_");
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
                // Completion times are capped at 100000 here, while PartialModel leaves them
                // unbounded.
                this.Cj[j] = this.model.NumVar(0.0, 100000.0, NumVarType.Float, "C_" + j);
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
            this.CreateConstraints();
            this.CreateObjective();
            // Fixed relative name, so each instance's model overwrites the last file.
            this.model.ExportModel("TimeLimited.lp");
        }

        /// <summary>
        /// Relative gap between incumbent and best bound from the last solve; Program reports it
        /// times 100 as a percentage.
        /// </summary>
        public double GetGap()
        {
            return this.model.GetMIPRelativeGap();
        }

        /// <summary>
        /// param.txt gives deltaS, maxp, I, J, K and V on six lines; each other file gives one
        /// value per line for each job, or for each batch in DelDates.txt. A short file makes Parse
        /// throw.
        /// </summary>
        private void InitializeParameters(string path)
        {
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

            this.dj = new double[this.J];
            using TextReader reader2 = new StreamReader(path + "/DueDate.txt");
            
            for (int j = 0; j < this.J; j++)
            {

                line = reader2.ReadLine();
                this.dj[j] = double.Parse(line);
            }

            this.deltaK = new double[this.K];
            using TextReader reader3 = new StreamReader(path + "/DelDates.txt");
            
            for (int k = 0; k < this.K; k++)
            {

                line = reader3.ReadLine();
                this.deltaK[k] = double.Parse(line);
            }

            
        }

        /// <summary>
        /// Same families as in PartialModel, but every X term is included, so any job may take any
        /// processor and batch.
        /// </summary>
        private void CreateConstraints()
        {
            
            
            ILinearNumExpr expr;

            // Each job gets exactly one processor and one batch.
            for (int j = 0; j < this.J; j++)
            {
                expr = this.model.LinearNumExpr();
                for (int i = 0; i < this.I; i++)
                {
                    for (int k = 0; k < this.K; k++)
                    {
                        expr.AddTerm(this.Xijk[i, j, k], 1.0);
                    }
                }
                this.consAssignment.Add(this.model.AddEq(expr, 1.0));
            }

            // Tj >= deltaK[k] - dj for the job's batch; with Tj >= 0 this is its tardiness, e.g.
            // batch date 10 and due date 7 give 3.
            for (int j = 0; j < this.J; j++)
            {
                expr = this.model.LinearNumExpr();
                for (int i = 0; i < this.I; i++)
                {

                    for (int k = 0; k < this.K; k++)
                    {
                       expr.AddTerm(this.Xijk[i, j, k], this.deltaK[k]);
                    }
                   
                }
                expr.AddTerm(this.Tj[j], -1.0);
                this.consTardDef.Add(this.model.AddLe(expr, this.dj[j]));
            }
            

            // Per batch, the total size Vj of its jobs may not exceed V.
            for (int k = 0; k < this.K; k++)
            {
                expr = this.model.LinearNumExpr();
                for (int j = 0; j < this.J; j++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        expr.AddTerm(this.Xijk[i, j, k], this.Vj[j]);
                    }
                }
                this.consvehicle.Add(this.model.AddLe(expr, this.V));
            }


            // For j < l, batch k and processor i: if both jobs sit on i in batch k the two X terms
            // reach 2, forcing Yijkl[i,j,l] to 0; with either job elsewhere the row leaves it
            // free.
            for (int j = 0; j < this.J-1; j++)
            {
                for (int l = j + 1; l < this.J; l++)
                {
                    for (int k = 0; k < this.K; k++)
                    {
                        for (int i = 0; i < this.I; i++)
                        {
                            expr = this.model.LinearNumExpr();
                            expr.AddTerm(this.Xijk[i, j, k], 1.0);
                           
                            expr.AddTerm(this.Xijk[i, l, k], 1.0);
                            

                            expr.AddTerm(this.Yijkl[i, j, l], 1.0);
                            this.consprecedence.Add(this.model.AddLe(expr, 2.0));
                        }
                    }
                }
            }


            // One row per processor i, with the X of that processor only, so only jobs that
            // share a processor are ordered.
            for (int j = 0; j < this.J - 1; j++)
            {
                for (int l = j + 1; l < this.J; l++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        expr = this.model.LinearNumExpr();
                        // Rearranged: Cl >= Cj + Pl - deltaS*(3 - Y[j,l] - xj - xl), where xj and
                        // xl sum X[i,j,k] and X[i,l,k] over k; with Y[j,l] = 1 and both jobs on i,
                        // l completes at least Pl after j.
                        expr.AddTerm(this.Cj[l], 1.0);
                        expr.AddTerm(this.Cj[j], -1.0);
                        expr.AddTerm(this.Yjl[j, l], -deltaS);
                        for (int k = 0; k < this.K; k++)
                        {
                            expr.AddTerm(this.Xijk[i, j, k], -deltaS);
                            expr.AddTerm(this.Xijk[i, l, k], -deltaS);
                        }
                        double rightside = -3.0 * deltaS + this.Pj[l];
                        this.conscomplete1.Add(this.model.AddGe(expr, rightside));
                    }
                }
            }


            // Mirror of the rows above: each pair sharing a processor is ordered one way or the
            // other by Y[j,l], and deltaS must exceed the completion gap the inactive row bridges.
            for (int j = 0; j < this.J - 1; j++)
            {
                for (int l = j + 1; l < this.J; l++)
                {
                    for (int i = 0; i < this.I; i++)
                    {
                        expr = this.model.LinearNumExpr();
                        expr.AddTerm(this.Cj[j], 1.0);
                        expr.AddTerm(this.Cj[l], -1.0);
                        expr.AddTerm(this.Yjl[j, l], this.deltaS);
                        for (int k = 0; k < this.K; k++)
                        {
                            expr.AddTerm(this.Xijk[i, j, k], -deltaS);
                            expr.AddTerm(this.Xijk[i, l, k], -deltaS);
                        }
                        // With Yjl=0 and both jobs on processor i, Cj >= Cl + Pj.
                        double rightside = -2.0 * deltaS + this.Pj[j];
                        this.conscomplete2.Add(this.model.AddGe(expr, rightside));
                    }
                }
            }


            // Completion no earlier than ready time plus processing time, e.g. rj = 4, Pj = 6
            // gives Cj >= 10.
            for (int j = 0; j < this.J; j++)
            {
                expr = this.model.LinearNumExpr();
                expr.AddTerm(this.Cj[j], 1.0);
                double rightside = (this.Pj[j] + this.rj[j]);
                this.conscomplete3.Add(this.model.AddGe(expr, rightside));
             
            }


            // The job's own batch gives Cj <= deltaK[k]; every other batch gives only Cj <=
            // deltaK[k] + deltaS.
            for (int k = 0; k < this.K; k++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    expr = this.model.LinearNumExpr();
                    expr.AddTerm(this.Cj[j], 1.0);
                    for (int i = 0; i < this.I; i++)
                    {
                        expr.AddTerm(this.Xijk[i, j, k], deltaS);
                    }
                    double rightside = this.deltaK[k] + deltaS;
                    this.conscomplete4.Add(this.model.AddLe(expr, rightside));
                }
               
            }


            // Ej >= deltaK[k] - Cj for the job's batch; other batches give Cj + Ej >= 0, which
            // never binds. Example: batch date 20, Cj = 15 gives Ej >= 5.
            for (int k = 0; k < this.K; k++)
            {
                for (int j = 0; j < this.J; j++)
                {
                    expr = this.model.LinearNumExpr();
                    expr.AddTerm(this.Cj[j], 1.0);
                    expr.AddTerm(this.Ej[j], 1.0);
                    for (int i = 0; i < this.I; i++)
                    {
                        expr.AddTerm(this.Xijk[i, j, k], -this.deltaK[k]);
                    }
                    this.conscomplete5.Add(this.model.AddGe(expr, 0.0));
                }
               
            }

        }

        /// <summary>
        /// Minimizes weighted tardiness plus weighted earliness; the variables are bounded only
        /// from below, so with positive weights the optimum sets each to the limit the rows give.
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
        /// Solves within the 3600 s limit; the getters need a status of Optimal or Feasible, which
        /// Program checks before reading.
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
        /// <summary>
        /// Frees the solver; no getter may be called afterwards.
        /// </summary>
        public void EndModel()
        {
            this.model.End();
        }

        /// <summary>
        /// Reads every X value; Program treats values above 0.5 as placements.
        /// </summary>
        public double[,,] GetXijVariables()
        {
            double[,,] xij = new double[this.I, this.J, this.K];
            for (int i = 0; i < this.I; i++)
            {

                for (int j = 0; j < this.J; j++)
                {
                    for (int k = 0; k < this.K; k++)
                    {
                        xij[i, j, k] = this.model.GetValue(this.Xijk[i, j, k]);
                        
                    }
                }
            }
            return xij;
        }

        /// <summary>
        /// Best bound found by the search, a lower limit on the objective of this minimization.
        /// </summary>
        public double GetBestObj()
        {
            return this.model.GetBestObjValue();
        }
    }
}
