/*
 * Builds and solves a smaller CPLEX model that only assigns each job to an index i and a delivery
 * date k, minimising total unweighted tardiness without completion-time variables. A binary
 * X[i,j,k] exists only where ready time plus processing time fits by deltaK[k]. Every constraint
 * and the getter test the same condition before touching an entry, so the null entries left in
 * Xijk are never used. Use follows the same order as the other model: construct, which writes
 * zenrevio.lp, then SolveModel, then the getters, and finally EndModel.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TalviVio
{
    class zenrevio
    {
        public int I;
        public int J;
        public int K;
        double[] Pj;
        double[] dj;
        double[] deltaK;
        double[] rj;
        Cplex model;

        INumVar[,,] Xijk;
        INumVar[] Tj;
        List<ICopyable> consAssignment;
        List<ICopyable> consTardGtzero;
        List<ICopyable> consTardDef;
        List<ICopyable> consDelTime;
        List<ICopyable> valid3;

        public zenrevio(string path)
        {
            InitializeParameters(path);
            model = new Cplex();
            Xijk = new INumVar[I, J, K];

            Tj = new INumVar[J];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        // A date earlier than the job's ready time plus processing time gets no
                        // variable at all, so the job cannot be placed there.
                        if (Pj[j] + rj[j] <= deltaK[k])
                        {
                            Xijk[i, j, k] = model.NumVar(0, 1, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);
                        }
                    }
                }
            }
            for (int j = 0; j < J; j++)
            {
                Tj[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "T_" + j);
            }
            consAssignment = new List<ICopyable>();
            consTardGtzero = new List<ICopyable>();
            consTardDef = new List<ICopyable>();
            consDelTime = new List<ICopyable>();
            valid3 = new List<ICopyable>();
            CreateConstraints();
            CreateObjective();
            model.ExportModel("zenrevio.lp");
        }

        /// <summary>
        /// Skips the first two lines of param.txt, reads I, J and K, and reads one more line
        /// without keeping its value.
        /// </summary>
        private void InitializeParameters(string path)
        {
            TextReader txtR = new StreamReader(path + "/param.txt");
            string line = "";

            line = txtR.ReadLine();
            line = txtR.ReadLine();
            line = txtR.ReadLine();
            I = Int32.Parse(line);
            line = txtR.ReadLine();
            J = Int32.Parse(line);
            line = txtR.ReadLine();
            K = Int32.Parse(line);
            line = txtR.ReadLine();
            Pj = new double[J];
            txtR.Close();
            txtR = new StreamReader(path + "/ProcessingTime.txt");
            for (int j = 0; j < J; j++)
            {
                line = txtR.ReadLine();
                Pj[j] = (double.Parse(line));
            }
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
            rj = new double[J];
            txtR.Close();
            txtR = new StreamReader(path + "/readytime.txt");
            line = "";
            for (int j = 0; j < J; j++)
            {
                line = txtR.ReadLine();
                rj[j] = (double.Parse(line));
            }
            txtR.Close();
        }

        private void CreateConstraints()
        {
            ILinearNumExpr expr;
            // Each job takes exactly one of its allowed (i, k) entries. If no date is late enough
            // for it, the sum is empty and 0 = 1 makes the model infeasible.
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (Pj[j] + rj[j] <= deltaK[k])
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
                expr.AddTerm(Tj[j], 1);
                consTardGtzero.Add(model.AddGe(expr, 0));
            }
            // Tj >= deltaK[k] - dj for the chosen date. Because the objective minimises Tj with a
            // weight of 1, Tj ends at the larger of that difference and 0.
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (Pj[j] + rj[j] <= deltaK[k])
                        {
                            expr.AddTerm(Xijk[i, j, k], deltaK[k]);
                        }
                    }
                }
                expr.AddTerm(Tj[j], -1);
                consTardDef.Add(model.AddLe(expr, dj[j]));
            }
            // Limits the processing of jobs assigned to i on dates up to k to deltaK[k] minus the
            // smallest ready time of all jobs; for example, a date of 20 with earliest ready time
            // 3 allows 17.
            for (int i = 0; i < I; i++)
            {
                for (int k = 0; k < K; k++)
                {
                    expr = model.LinearNumExpr();
                    for (int j = 0; j < J; j++)
                    {
                        if (Pj[j] + rj[j] <= deltaK[k])
                        {
                            for (int kp = 0; kp <= k; kp++)
                            {
                                if (Pj[j] + rj[j] <= deltaK[kp])
                                {
                                    expr.AddTerm(Xijk[i, j, kp], Pj[j]);
                                }
                            }
                        }
                        // The constraint is added inside the job loop. Each (i, k) therefore
                        // yields J constraints, and the j-th one covers the allowed jobs 0 through
                        // j.
                        consDelTime.Add(model.AddLe(expr, deltaK[k] - rj.Min()));
                    }
                }
            }
            // If j goes to date k through i, then j's ready time and processing time, plus the
            // processing of each other job on i with a ready time no earlier than j's, delivered
            // on date k or earlier, must fit by deltaK[k].
            for (int k = 0; k < K; k++)
            {
                for (int i = 0; i < I; i++)
                {
                    for (int j = 0; j < J; j++)
                    {
                        expr = model.LinearNumExpr();
                        if (Pj[j] + rj[j] <= deltaK[k])
                        {
                            expr.AddTerm(Xijk[i, j, k], Pj[j] + rj[j]);
                        }
                        for (int jp = 0; jp < J; jp++)
                        {
                            if (rj[jp] >= rj[j] && !(j == jp))
                            {
                                for (int kp = 0; kp <= k; kp++)
                                {
                                    if (Pj[jp] + rj[jp] <= deltaK[kp])
                                    {
                                        expr.AddTerm(Xijk[i, jp, kp], Pj[jp]);
                                    }
                                }
                            }
                        }
                        
                        valid3.Add(model.AddLe(expr, deltaK[k]));
                    }
                }
            }
        }
        /// <summary>
        /// Every job's tardiness counts with weight 1; this model has no earliness term.
        /// </summary>
        private void CreateObjective()
        {
            ILinearNumExpr obj = model.LinearNumExpr();
            for (int j = 0; j < J; j++)
            {
                obj.AddTerm(Tj[j], 1);
            }
             model.AddObjective(ObjectiveSense.Minimize, obj);
        }
        public Cplex.Status SolveModel()
        {
            model.Solve();
            Cplex.Status status = model.GetStatus();
            return status;
        }
        public double GetObjectiveValueofModel()
        {
            return model.GetObjValue();
        }
        public void EndModel()
        {
            model.End();
        }
        /// <summary>
        /// Queries only the entries that were created; every skipped (i, j, k) stays 0 in the
        /// returned array.
        /// </summary>
        internal double[,,] GetXijVariables()
        {
            double[,,] xij = new double[I, J, K];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (Pj[j] + rj[j] <= deltaK[k])
                        {
                            xij[i, j, k] = model.GetValue(Xijk[i, j, k]);
                        }
                    }
                }
            }
            return xij;
        }
        public double GetBestObj()
        {
            return model.GetBestObjValue();
        }
        public double GetGap()
        {
            return model.GetMIPRelativeGap();
        }
    }
}
