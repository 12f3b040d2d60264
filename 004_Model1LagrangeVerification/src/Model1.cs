/*
 * Builds and solves a CPLEX mixed-integer model that, for a fixed split of jobs into groups, picks
 * one index k for each job and orders jobs that share a group, minimizing weighted tardiness T and
 * earliness E measured against the DelDates.txt value of the chosen k. The constructor reads the
 * instance files and creates binary X (group, job, k) and Y (job pair) variables plus continuous
 * C, E and T per job. It then adds the constraint rows, the objective and the optional
 * CreateValid3 rows, and exports the model to an LP file. SolveModel must run before any getter,
 * and EndModel frees the solver. Which X terms enter each row is decided by the group lists in the
 * jobs argument.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model1LagrangeVerification
{
    class Model1
    {
        public int I;
        public int J;
        public int K;
        double[] ej;
        double[] tj;
        double[] dj;
        double[] Pj;
        double[] Vj;
        double[] rj;
        double V;
        double[] deltaK;
        /// <summary>
        /// Acts as the big-M of rows (5), (6) and (8): each row is loosened by a multiple of deltaS
        /// when its indicator variables switch it off.
        /// </summary>
        double deltaS;
        double maxp;
        private Cplex model;
        /// <summary>
        /// Indexed [group, job, k]; one binary is created for every combination, whether or not
        /// that group lists the job.
        /// </summary>
        private INumVar[,,] Xijk;
        private INumVar[,] Yjl;
        private INumVar[] Tj;
        private INumVar[] Ej;
        private INumVar[] Cj;
       
       
        private List<ICopyable> consAssignment;//xijk
        private List<ICopyable> consTardGtzero;
        private List<ICopyable> consTardDef;
        private List<ICopyable> consvehicle;
        private List<ICopyable> consprecedence;//yjl
        private List<ICopyable> conscomplete1;
        private List<ICopyable> conscomplete2;
        private List<ICopyable> conscomplete3;
        private List<ICopyable> conscomplete4;
        private List<ICopyable> conscomplete5;
        private List<ICopyable> valid1;
        private List<ICopyable> valid2;
        private List<ICopyable> valid3;

        public Model1(string path,List<int>[] jobs, bool val3)
        {
           
            InitializeParameters(path);
            model = new Cplex();
            // Time limit in seconds; a relative gap tolerance of 0 means no near-optimal solution
            // is treated as finished before the limit.
            model.SetParam(Cplex.Param.TimeLimit, 3600);
            model.SetParam(Cplex.Param.MIP.Tolerances.MIPGap, 0.0);

            Xijk = new INumVar[I, J, K];
            Yjl = new INumVar[J, J];
            Tj = new INumVar[J];
            Ej = new INumVar[J];
            Cj = new INumVar[J];
          
            //creat variables
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                        Xijk[i, j, k] = model.NumVar(0, 1, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);
                }
            }

            for (int j = 0; j < J; j++)
            {
                for (int l = 0; l < J; l++)
                {
                    Yjl[j, l]=model.NumVar(0, 1, NumVarType.Bool, "Y_" + j + "_" + l+"_");
                }
            }
            for (int j = 0; j < J; j++)
            {
                Cj[j] = model.NumVar(0, double.PositiveInfinity,NumVarType.Float,"C_"+j);
                Ej[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "E_"+j);
                Tj[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "T_"+j);
            }

            
            //creat constraints
            consAssignment = new List<ICopyable>();
            consTardGtzero = new List<ICopyable>();
            consTardDef = new List<ICopyable>();
            consvehicle = new List<ICopyable>();
            consprecedence=new List<ICopyable>();
            conscomplete1 = new List<ICopyable>();
            conscomplete2 = new List<ICopyable>();
            conscomplete3 = new List<ICopyable>();
            conscomplete4 = new List<ICopyable>();
            conscomplete5=new List<ICopyable>();
            valid1 = new List<ICopyable>();
            valid2 = new List<ICopyable>();
            valid3 = new List<ICopyable>();

            CreateConstraints(jobs);
          
            //create objective function
            CreateObjective();
            CreateValid3(val3);



            // Writes to the working directory under a fixed name, so each new Model1 replaces the
            // file written for the previous instance.
            model.ExportModel("Model1lagrange.lp");


        }

        /// <summary>
        /// The param.txt lines, in order, are deltaS, maxp, I, J, K and V. Each job file then
        /// supplies J values and DelDates.txt supplies K values, one per line, parsed with the
        /// current culture's number format.
        /// </summary>
        private void InitializeParameters(string path)
        {

            System.IO.TextReader tr = new System.IO.StreamReader(path + "/param.txt");
            string line = "";
            line = tr.ReadLine();
            deltaS = double.Parse(line);

            line = tr.ReadLine();
            maxp = double.Parse(line);

            line = tr.ReadLine();
            I = int.Parse(line);
            line = tr.ReadLine();
            J = int.Parse(line);

            line = tr.ReadLine();
            K = int.Parse(line);

            line = tr.ReadLine();
            V = double.Parse(line);

            Vj = new double[J];
            tr.Close();
            tr = new System.IO.StreamReader(path + "/jobsize.txt");
            line = "";
            for (int i = 0; i < J; i++)
            {
                line = tr.ReadLine();
                Vj[i] = double.Parse(line);
            }

            rj = new double[J];
            tr.Close();
            tr = new System.IO.StreamReader(path + "/readytime.txt");
            line = "";
            for (int i = 0; i < J; i++)
            {
                line = tr.ReadLine();
                rj[i] = double.Parse(line);
            }

            ej = new double[J];
            tr.Close();
            tr = new System.IO.StreamReader(path + "/earlypenalty.txt");
            line = "";
            for (int i = 0; i < J; i++)
            {
                line = tr.ReadLine();
                ej[i] = double.Parse(line);
            }

            tr.Close();
            tr = new System.IO.StreamReader(path + "/tardypenalty.txt");
            tj = new double[J];

            for (int i = 0; i < J; i++)
            {
                line = tr.ReadLine();
                tj[i] = double.Parse(line);
            }

            Pj = new double[J];
            tr.Close();
            tr = new System.IO.StreamReader(path + "/ProcessingTime.txt");
            for (int i = 0; i < J; i++)
            {
                line = tr.ReadLine();
                Pj[i] = double.Parse(line);
            }
            tr.Close();

            dj = new double[J];
            using System.IO.TextReader tr1 = new System.IO.StreamReader(path + "/DueDate.txt");
            for (int i = 0; i < J; i++)
            {
                line = tr1.ReadLine();
                dj[i] = double.Parse(line);
            }

            deltaK = new double[K];
            using System.IO.TextReader tr2 = new System.IO.StreamReader(path + "/DelDates.txt");
            for (int i = 0; i < K; i++)
            {
                line = tr2.ReadLine();
                deltaK[i] = double.Parse(line);
            }

        }

        /// <summary>
        /// Rows are numbered (1)-(9) as in the inline labels. Within this method, X entries of a
        /// group that does not list the job appear only in (4). Only (4), (5) and (6) emit one row
        /// per job pair sharing a group.
        /// </summary>
        private void CreateConstraints(List<int>[] jobs)
        {
            ILinearNumExpr expr;
            //(1) consAssigment
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            expr.AddTerm(Xijk[i, j, k], 1);
                        }
                    }

                }

               
                // For a job listed in exactly one group, this row forces exactly one k. A job
                // listed in no group leaves an empty sum, so the row becomes 0 = 1 and the model
                // is infeasible.
                consAssignment.Add(model.AddEq(expr, 1));

            }

            //(2) consTardDef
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

                expr.AddTerm(Tj[j], -1);
                // Rearranged, this gives T_j >= deltaK[k] - d_j for the chosen k, with T_j >= 0
                // from its bound. For example, deltaK=10 and d=7 give T_j >= 3, while d=12 leaves
                // only T_j >= 0.
                consTardDef.Add(model.AddLe(expr, dj[j]));
            }



            //(3) consvehicle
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
                // For each k, the summed jobsize of the jobs choosing k cannot exceed V.
                consvehicle.Add(model.AddLe(expr, V));
            }

            //(4) consprecedence
            for (int j = 0; j < J - 1; j++)
            {
                for (int l = j + 1; l < J; l++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        // When (1) has set the sum over k of X[i,j,k] to 1, the row reduces to
                        // (other-group X of l) + Y[j,l] <= 1. Y[j,l] can then be 1 only if no
                        // X[m,l,k] of another group m is 1.
                        if (jobs[i].Contains(j) && jobs[i].Contains(l))
                        {
                            expr = model.LinearNumExpr();
                            for (int k = 0; k < K; k++)
                            {
                                expr.AddTerm(Xijk[i, j, k], 1);

                            }
                            for (int k = 0; k < K; k++)
                            {
                                for (int m = 0; m < I; m++)
                                {
                                    if (m != i)
                                    {
                                        expr.AddTerm(Xijk[m, l, k], 1);
                                    }
                                }
                            }
                            expr.AddTerm(Yjl[j, l], 1);

                            consprecedence.Add(model.AddLe(expr, 2));
                        }
                    }
                }
            }

            //(5) conscomplete1
            for (int k = 0; k < J - 1; k++)
            {
                for (int j = k + 1; j < J; j++)
                {
                    for (int i = 0; i < I; i++)
                        if (jobs[i].Contains(k) && jobs[i].Contains(j))
                        {
                            // Here k and j are both job indices, and m runs over the K indices.
                            // Rearranged: C_j >= C_k + P_j - deltaS*(3 - Y[k,j] - sum X[i,k,.] -
                            // sum X[i,j,.]). With both sums at 1, Y[k,j]=1 gives C_j >= C_k + P_j,
                            // and Y[k,j]=0 loosens the row by deltaS. For example, C_k=5, P_j=4
                            // and Y=1 force C_j >= 9.
                            expr = model.LinearNumExpr();

                            expr.AddTerm(Cj[j], 1);
                            expr.AddTerm(Cj[k], -1);
                            expr.AddTerm(Yjl[k, j], -deltaS);
                            for (int m = 0; m < K; m++)
                            {
                                expr.AddTerm(Xijk[i, k, m], -deltaS);
                            }
                            for (int m = 0; m < K; m++)
                            {
                                expr.AddTerm(Xijk[i, j, m], -deltaS);
                            }

                            double M1 = (-3 * deltaS) + Pj[j];

                            conscomplete1.Add(model.AddGe(expr, M1));

                        }
                }
            }



            //(6) conscomplete2
            for (int k = 0; k < J - 1; k++)
            {
                for (int j = k + 1; j < J; j++)
                {
                    for (int i = 0; i < I; i++)
                        if (jobs[i].Contains(k) && jobs[i].Contains(j))
                        {
                            // Rearranged: C_k >= C_j + P_k - deltaS*Y[k,j] - deltaS*(2 - sum
                            // X[i,k,.] - sum X[i,j,.]). With both sums at 1, Y[k,j]=0 gives C_k >=
                            // C_j + P_k, so together with (5) the value of Y[k,j] chooses which
                            // job of the pair finishes later.
                            expr = model.LinearNumExpr();

                            expr.AddTerm(Cj[k], 1);
                            expr.AddTerm(Cj[j], -1);
                            expr.AddTerm(Yjl[k, j], deltaS);
                            for (int m = 0; m < K; m++)
                            {
                                expr.AddTerm(Xijk[i, k, m], -deltaS);
                            }
                            for (int m = 0; m < K; m++)
                            {
                                expr.AddTerm(Xijk[i, j, m], -deltaS);
                            }

                            double M1 = ((-2) * deltaS) + Pj[k];

                            conscomplete2.Add(model.AddGe(expr, M1));
                        }
                }
            }

            // (7)conscomplete3
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                expr.AddTerm(Cj[j], 1);

                double M1 = Pj[j] + rj[j];
                // No job completes before its ready time plus its processing time.
                conscomplete3.Add(model.AddGe(expr, M1));

            }
            //(8) conscomplete4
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
                    double M1 = deltaK[k] + deltaS;
                    // If job j chooses k, this gives C_j <= deltaK[k]; otherwise the row is C_j <=
                    // deltaK[k] + deltaS. For example, deltaK=10 and deltaS=100 give C_j <= 10
                    // when chosen and C_j <= 110 when not.
                    conscomplete4.Add(model.AddLe(expr, M1));
                }
            }
            //(9) conscomplete5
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
                    // Gives E_j >= deltaK[k] - C_j for the chosen k; for any other k the row
                    // reduces to E_j >= -C_j. For example, deltaK=10 and C_j=6 give E_j >= 4.
                    conscomplete5.Add(model.AddGe(expr, 0));
                }
            }



        }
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
                            for (int m = 0; m < k; m++)
                            {
                                expr.AddTerm(Xijk[i, j, m], Pj[j]);

                            }
                        }
                        valid2.Add(model.AddLe(expr, deltaK[k]));
                    }
                }
            }
           
        }
        /// <summary>
        /// When v3 is true, adds one row per (k, group, job) over every group, without checking the
        /// jobs lists. If job j takes k in group i, then r_j + P_j plus the processing times of
        /// every other job m at the same k in that group with r_m &gt;= r_j must fit within
        /// deltaK[k]. For example, r_j=2, P_j=3 and one such m with P_m=5 against deltaK=9 give 5 +
        /// 5 = 10 &gt; 9, so both cannot take that k.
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
                            for (int m = 0; m < J; m++)
                            {
                                if (rj[m] >= rj[j] && j != m)
                                {
                                    expr.AddTerm(Xijk[i, m, k], Pj[m]);
                                }
                            }
                            valid3.Add(model.AddLe(expr, deltaK[k]));

                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Minimizes the sum of tardypenalty*T_j plus earlypenalty*E_j. T and E have only the lower
        /// bounds from (2) and (9), so positive weights push them down to those bounds.
        /// </summary>
        private void CreateObjective()
        {
            ILinearNumExpr objExpr = model.LinearNumExpr();
            for (int j = 0; j < J; j++)
            {
                objExpr.AddTerm(Tj[j], tj[j]);
                objExpr.AddTerm(Ej[j], ej[j]);
            }
            model.AddObjective(ObjectiveSense.Minimize, objExpr);

        }


        /// <summary>
        /// Solves under the constructor's time limit and returns the CPLEX status; the getters
        /// below read the solution of this solve.
        /// </summary>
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
        /// <summary>
        /// Releases the native CPLEX model; no getter may be called afterwards.
        /// </summary>
        public void EndModel()
        {

            model.End();
        }

        /// <summary>
        /// Copies X values only where group i lists job j; every other entry of the returned array
        /// stays 0.
        /// </summary>
        internal double[,,] GetXijVariables(List<int>[] jobs)
        {
            double[,,] xijk = new double[I, J, K];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (jobs[i].Contains(j))
                        {
                            xijk[i, j, k] = model.GetValue(Xijk[i, j, k]);
                        }
                    }
                }
            }
            return xijk;

        }

        /// <summary>
        /// Reads only pairs j&lt;l that share some group; every other entry, including each
        /// l&lt;=j, stays 0.
        /// </summary>
        internal double[,] GetYjlVariables(List<int>[] jobs)
        {
            double[,] yjl = new double[J, J];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J - 1; j++)
                {
                    for (int l = j + 1; l < J; l++)
                    {
                        if (jobs[i].Contains(j) && jobs[i].Contains(l))
                        {
                            yjl[j, l] = model.GetValue(Yjl[j, l]);
                        }
                    }
                }
            }

            return yjl;

        }

        internal double[] GetCompletionTimes()
        {
            double[] c = new double[J];
            for (int j = 0; j < J; j++)
            {
                c[j] = model.GetValue(Cj[j]);
            }
            return c;
        }
        /// <summary>
        /// Best bound CPLEX has proved so far for this minimization.
        /// </summary>
        public double GetBestObj()
        {
            return model.GetBestObjValue();
        }
        /// <summary>
        /// Relative MIP gap as a fraction; Program multiplies it by 100.
        /// </summary>
        public double GetGap()
        {
            return model.GetMIPRelativeGap();
        }
    }
    }
