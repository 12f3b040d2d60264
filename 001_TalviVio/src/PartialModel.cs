/*
 * Builds and solves a CPLEX mixed-integer model that delivers each job on one of K delivery dates,
 * through one of the indices i whose list in jobs contains it. It also orders pairs of jobs that
 * share such a list, tracks completion times, and minimises weighted earliness plus weighted
 * tardiness. The constructor reads all data from text files in one directory, creates the
 * variables, adds the constraints and the objective, and writes partialmodel.lp. Callers then call
 * SolveModel, read results through the getters and finish with EndModel, which releases the CPLEX
 * object. The getters should get the same jobs array as the constructor so they read back exactly
 * the X and Y entries the constraints use.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TalviVio
{
    class PartialModel
    {
        public int I;
        public int J;
        public int K;
        /// <summary>
        /// Per-job data, each of length J: ej and tj weight earliness and tardiness in the
        /// objective, dj is the due date, Pj the processing time, Vj the size counted against the
        /// per-date capacity V, and rj the ready time.
        /// </summary>
        double[] ej;
        double[] tj;
        double[] dj;
        double[] Pj;
        double[] Vj;
        double[] rj;
        double V;
        /// <summary>
        /// deltaK holds the K delivery dates; deltaS is the big-M constant that switches the
        /// ordering and completion constraints on or off.
        /// </summary>
        double[] deltaK;
        double deltaS;
        double maxp;
        Cplex model;
        /// <summary>
        /// X[i,j,k] is 1 when job j is delivered on date k through index i; Y[j,jp], used only for
        /// j &lt; jp, picks which of two jobs sharing a list is completed first.
        /// </summary>
        INumVar[,,] Xijk;
        INumVar[,] Yjl;
        /// <summary>
        /// Tj, Ej and Cj are the non-negative tardiness, earliness and completion time of each job.
        /// </summary>
        INumVar[] Tj;
        INumVar[] Ej;
        INumVar[] Cj;
        /// <summary>
        /// Handles of the added constraints, grouped by family; the code here only appends to them.
        /// </summary>
        List<ICopyable> consAssignment;
        List<ICopyable> consTardGtzero;
        List<ICopyable> consTardDef;
        List<ICopyable> consvehicle;
        List<ICopyable> consprecedence;
        List<ICopyable> conscomplete1;
        List<ICopyable> conscomplete2;
        List<ICopyable> conscomplete3;
        List<ICopyable> conscomplete4;
        List<ICopyable> conscomplete5;
        List<ICopyable> valid1;
        List<ICopyable> valid2;
        List<ICopyable> valid3;

        public PartialModel(string path, List<int>[] jobs, double duration)
        {
            InitializeParameters(path);
            model = new Cplex();
            // CPLEX reads this limit in seconds, so the solve gets what remains of a one-hour
            // budget; for example, a duration of 600 leaves 3000 seconds.
            model.SetParam(Cplex.Param.TimeLimit, 3600-duration);
            // A zero relative gap makes CPLEX stop only at a proven optimum or at the time limit.
            model.SetParam(Cplex.Param.MIP.Tolerances.MIPGap, 0.0);
            Xijk = new INumVar[I, J, K];
            Yjl = new INumVar[J, J];
            
            Tj = new INumVar[J];
            Ej = new INumVar[J];
            Cj = new INumVar[J];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        // Binaries are created for every (i, j, k), but the constraints only use
                        // the entries where jobs[i] contains j.
                        Xijk[i, j, k] = model.NumVar(0, 1, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);
                    }
                }
            }
            for (int j = 0; j < J; j++)
            {
                for (int jp = 0; jp < J; jp++)
                {
                    Yjl[j, jp] = model.NumVar(0, 1, NumVarType.Bool, "Y_" + j + "_" + jp + "_");
                }
            }
            for (int j = 0; j < J; j++)
            {
                Cj[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "C_" + j);
                Ej[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "E_" + j);
                Tj[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "T_" + j);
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
            CreateConstraints(jobs);
            CreateObjective();
            // Writes the model in LP format to the working directory, replacing any earlier file
            // of that name.
            model.ExportModel("partialmodel.lp");
        }
        
        /// <summary>
        /// param.txt holds, one per line, deltaS, maxp, I, J, K and V. Every other file holds one
        /// number per line: J lines, except DelDates.txt, which has K. Extra lines are ignored. A
        /// file that is too short makes ReadLine return null, and double.Parse then throws. Parsing
        /// uses the current culture's number format.
        /// </summary>
        private void InitializeParameters(string path)
        {
            TextReader txtR = new StreamReader(path + "/param.txt");
            string line = "";

            line = txtR.ReadLine();
            deltaS = Double.Parse(line);
            line = txtR.ReadLine();
            maxp = Double.Parse(line);
            line = txtR.ReadLine();
            I = Int32.Parse(line);
            line = txtR.ReadLine();
            J = Int32.Parse(line);
            line = txtR.ReadLine();
            K = Int32.Parse(line);
            line = txtR.ReadLine();
            V = Double.Parse(line);
            // Array sizes come from J and K, so param.txt has to be read before any per-job file.
            Vj = new double[J];
            txtR.Close();
            txtR = new StreamReader(path + "/jobsize.txt");
            line = "";
            for (int j = 0; j < J; j++)
            {
                line = txtR.ReadLine();
                Vj[j] = (double.Parse(line));
            }
            rj = new double[J];
            txtR.Close();
            txtR = new StreamReader(path + "/readytime.txt");
            line = "";
            for (int j = 0; j < J; j++)
            {
                line = txtR.ReadLine();
                rj[j] = (double.Parse(line));
            }
            ej = new double[J];
            txtR.Close();
            txtR = new StreamReader(path + "/earlypenalty.txt");
            line = "";
            for (int j = 0; j < J; j++)
            {
                line = txtR.ReadLine();
                ej[j] = (double.Parse(line));
            }
            txtR.Close();
            txtR = new StreamReader(path + "/tardypenalty.txt");
            tj = new double[J];
            for (int j = 0; j < J; j++)
            {
                line = txtR.ReadLine();
                tj[j] = (double.Parse(line));
            }
            Pj = new double[J];
            txtR.Close();
            txtR = new StreamReader(path + "/ProcessingTime.txt");
            for (int j = 0; j < J; j++)
            {
                line = txtR.ReadLine();
                Pj[j] = (double.Parse(line));
            }
            txtR.Close();
            dj = new double[J];
            using TextReader txtR2 = new StreamReader(path + "/DueDate.txt");
            for (int j = 0; j < J; j++)
            {
                line = txtR2.ReadLine();
                dj[j] = (double.Parse(line));
            }
            deltaK = new double[K];
            using TextReader txtR3 = new StreamReader(path + "/DelDates.txt");
            for (int k = 0; k < K; k++)
            {
                line = txtR3.ReadLine();
                deltaK[k] = (double.Parse(line));
            }
        }
        private void CreateConstraints(List<int>[] jobs)
        {
            ILinearNumExpr expr;
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        // Only lists that contain j contribute to the sum. A job that appears in
                        // no list leaves the constraint as 0 = 1, and the model is infeasible.
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(Xijk[i, j, k], 1);
                        }
                    }
                }
                consAssignment.Add(model.AddEq(expr, 1));
            }
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(Xijk[i, j, k], deltaK[k]);
                        }
                    }
                }
                // Gives Tj >= deltaK[k] - dj for the chosen date; for example, delivery at 10 with
                // due date 7 gives Tj >= 3. Because Tj is minimised with a positive weight and
                // bounded below by 0, it settles at the larger of that difference and 0.
                expr.AddTerm(Tj[j], -1);
                consTardDef.Add(model.AddLe(expr, dj[j]));
            }
            for (int k = 0; k < K; k++)
            {
                expr = model.LinearNumExpr();
                for (int j = 0; j < J; j++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(Xijk[i, j, k], Vj[j]);
                        }
                    }
                }
                // The sizes of all jobs delivered on date k must total at most V.
                consvehicle.Add(model.AddLe(expr, V));
            }
            // For each pair j < jp sharing list i: if j is delivered through i and jp gets a term
            // of 1 from another index, the sum already reaches 2, which forces Y[j,jp] to 0.
            for (int j = 0; j < J - 1; j++)
            {
                for (int jp = j + 1; jp < J; jp++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(jp))
                        {
                            expr = model.LinearNumExpr();
                            for (int k = 0; k < K; k++)
                            {
                                expr.AddTerm(Xijk[i, j, k], 1);
                            }
                            for (int k = 0; k < K; k++)
                            {
                                for (int ip = 0; ip < I; ip++)
                                {
                                    if (ip != i)
                                    {
                                        expr.AddTerm(Xijk[ip, jp, k], 1);
                                    }
                                }
                            }
                            expr.AddTerm(Yjl[j, jp], 1);
                            consprecedence.Add(model.AddLe(expr, 2));
                        }
                    }
                }
            } 
            // Rearranged, this reads Cjp >= Cj + Pjp - deltaS*(3 - Y - Xj - Xjp), where Xj and Xjp
            // are the date sums through i. With Y = 1 and both jobs through i, the slack is 0, so
            // jp finishes at least Pjp after j; otherwise deltaS relaxes the bound.
            for (int j = 0; j < J - 1; j++)
            {
                for (int jp = j + 1; jp < J; jp++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(jp))
                        {
                            expr = model.LinearNumExpr();
                            expr.AddTerm(Cj[jp], 1);
                            expr.AddTerm(Cj[j], -1);
                            expr.AddTerm(Yjl[j, jp], -deltaS);
                            for (int k = 0; k < K; k++)
                            {
                                expr.AddTerm(Xijk[i, j, k], -deltaS);
                            }
                            for (int k = 0; k < K; k++)
                            {
                                expr.AddTerm(Xijk[i, jp, k], -deltaS);
                            }
                            double rhs = -3 * deltaS + Pj[jp]; 
                            conscomplete1.Add(model.AddGe(expr, rhs));
                        }
                    }
                }
            }
            // The mirror case: Cj >= Cjp + Pj - deltaS*(2 + Y - Xj - Xjp). This binds only when Y
            // = 0 and both jobs go through i, so j then runs after jp.
            for (int j = 0; j < J - 1; j++)
            {
                for (int jp = j + 1; jp < J; jp++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(jp))
                        {
                            expr = model.LinearNumExpr();
                            expr.AddTerm(Cj[j], 1);
                            expr.AddTerm(Cj[jp], -1);
                            expr.AddTerm(Yjl[j, jp], deltaS);
                            for (int k = 0; k < K; k++)
                            {
                                expr.AddTerm(Xijk[i, j, k], -deltaS);
                            }
                            for (int k = 0; k < K; k++)
                            {
                                expr.AddTerm(Xijk[i, jp, k], -deltaS);
                            }
                            double rhs = -2 * deltaS + Pj[j];
                            conscomplete2.Add(model.AddGe(expr, rhs));
                        }
                    }
                }
            }
            // A job cannot finish before its ready time plus its processing time; for example, r =
            // 2 and P = 3 give C >= 5.
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                expr.AddTerm(Cj[j], 1);
                double rhs = Pj[j] + rj[j];
                conscomplete3.Add(model.AddGe(expr, rhs));
            }
            // If j is delivered on date k, this forces Cj <= deltaK[k]. Otherwise the bound
            // loosens to deltaK[k] + deltaS, and that looser bound applies for every k.
            for (int k = 0; k < K; k++)
            {
                for (int j = 0; j < J; j++)
                {
                    expr = model.LinearNumExpr();
                    expr.AddTerm(Cj[j], 1);
                    for (int i = 0; i < I; i++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(Xijk[i, j, k], deltaS);
                        }
                    }
                    double rhs = deltaK[k] + deltaS;
                    conscomplete4.Add(model.AddLe(expr, rhs));
                }
            }
            // Gives Ej >= deltaK[k] - Cj for the chosen date; for example, completion at 4 and
            // delivery at 10 give Ej >= 6.
            for (int k = 0; k < K; k++)
            {
                for (int j = 0; j < J; j++)
                {
                    expr = model.LinearNumExpr();
                    expr.AddTerm(Cj[j], 1);
                    expr.AddTerm(Ej[j], 1);
                    for (int i = 0; i < I; i++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(Xijk[i, j, k], -deltaK[k]);
                        }
                    }
                    conscomplete5.Add(model.AddGe(expr, 0));
                }
            }
        }
        /// <summary>
        /// When the flag is set, allows date k for job j only if its ready time plus processing
        /// time fits by deltaK[k]. The sum runs over every i, not only the lists containing j.
        /// </summary>
        private void CreateValid1(bool v1)
        {
            if (v1)
            {
                ILinearNumExpr expr;
                for (int k = 0; k < K; k++)
                {
                    for (int j = 0; j < J; j++)
                    {
                        expr = model.LinearNumExpr();
                        for (int i = 0; i < I; i++)
                        {
                            expr.AddTerm(Xijk[i, j, k], Pj[j] + rj[j]);
                        }
                        valid1.Add(model.AddLe(expr, deltaK[k]));
                    }
                }
            }
            
        }

        /// <summary>
        /// When the flag is set, the processing of jobs delivered through i on dates before k must
        /// total at most deltaK[k].
        /// </summary>
        private void CreateValid2(bool v2)
        {
            if (v2)
            {
                ILinearNumExpr expr;
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        expr = model.LinearNumExpr();
                        for (int j = 0; j < J; j++)
                        {
                            // Here kp < k excludes date k itself, unlike the cut in zenrevio, which
                            // uses kp <= k.
                            for (int kp = 0; kp < k; kp++)
                            {
                                expr.AddTerm(Xijk[i, j, kp], Pj[j]);
                            }
                        }
                        valid2.Add(model.AddLe(expr, deltaK[k]));
                    }
                }     
            }
        }

        /// <summary>
        /// When the flag is set: if j is delivered on date k through i, then j's ready time, its
        /// processing time and the processing of every other job on the same i and date with a
        /// ready time no earlier than j's must fit by deltaK[k]. For example, r = 2, P = 3 plus a
        /// later job with P = 4 gives 9 &lt;= 10.
        /// </summary>
        private void CreateValid3(bool v3)
        {
            if (v3)
            {
                ILinearNumExpr expr;
                for (int k = 0; k < K; k++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        for (int j = 0; j < J; j++)
                        {
                            expr = model.LinearNumExpr();
                            expr.AddTerm(Xijk[i, j, k], Pj[j] + rj[j]);
                            for (int jp = 0; jp < J; jp++)
                            {
                                if (rj[jp] >= rj[j] && !(j == jp))
                                {
                                    expr.AddTerm(Xijk[i, jp, k], Pj[jp]);
                                }
                            }
                            valid3.Add(model.AddLe(expr, deltaK[k]));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Minimises the sum of tj*Tj + ej*Ej over all jobs. With both weights positive, Tj and Ej
        /// fall to the smallest values the constraints allow.
        /// </summary>
        private void CreateObjective()
        {
            ILinearNumExpr obj = model.LinearNumExpr();
            for (int j = 0; j < J; j++)
            {
                obj.AddTerm(Tj[j], tj[j]);
                obj.AddTerm(Ej[j], ej[j]);
            }
            model.AddObjective(ObjectiveSense.Minimize, obj);
        }
        /// <summary>
        /// Runs the search within the configured limits and returns CPLEX's final status, for
        /// example Optimal, or Feasible when time runs out with an incumbent.
        /// </summary>
        public Cplex.Status SolveModel()
        {
            model.Solve();
            Cplex.Status status = model.GetStatus();
            return status;
        }
        /// <summary>
        /// Reads the incumbent's objective value, so it requires that a solution was found.
        /// </summary>
        public double GetObjectiveValueofModel()
        {
            return model.GetObjValue();
        }
        /// <summary>
        /// Frees the native CPLEX resources; no other method of this object can be used afterwards.
        /// </summary>
        public void EndModel()
        {
            model.End();
        }
        /// <summary>
        /// Entries where jobs[i] lacks j are not queried and stay 0.
        /// </summary>
        internal double[,,] GetXijVariables(List<int>[] jobs)
        {
            double[,,] xij = new double[I, J, K];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            xij[i, j, k] = model.GetValue(Xijk[i, j, k]);
                        }
                    }
                }
            }
            return xij;
        }
        /// <summary>
        /// Fills only the upper triangle j &lt; jp for pairs that share some list; every other
        /// entry stays 0. A pair shared by several lists is read once for each of them, always with
        /// the same value.
        /// </summary>
        internal double[,] GetYjlVariables(List<int>[] jobs)
        {
            double[,] yjl = new double[J, J];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J - 1; j++)
                {
                    for (int jp = j + 1; jp < J; jp++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(jp))
                        {
                            yjl[j, jp] = model.GetValue(Yjl[j, jp]);
                        }
                    }
                }
            }
            return yjl;
        }
        internal double[] GetCompletionTimes()
        {
            double[] times = new double[J];
            for (int j = 0; j < J; j++)
            {
                times[j] = model.GetValue(Cj[j]);
            }
            return times;
        }

        /// <summary>
        /// The best proven bound on the minimum, which can lie below the incumbent when the time
        /// limit stops the search.
        /// </summary>
        public double GetBestObj()
        {
            return model.GetBestObjValue();
        }

        /// <summary>
        /// The relative distance between the incumbent and the best bound; it is 0 at a proven
        /// optimum.
        /// </summary>
        public double GetGap()
        {
            return model.GetMIPRelativeGap();
        }
    }
}
