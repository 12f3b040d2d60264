/*
 * For one machine, with each job's delivery date fixed by xijk, builds a CPLEX model that
 * sequences the machine's jobs to cut earliness cost. Cj are completion times and Ej earliness,
 * and binary Yjl order each pair taken in list order. deltaS serves as the big-M that switches
 * each ordering row off. Tardiness no longer depends on the sequence, so it is computed up front
 * into Tj and added back in GetObjectiveValueofModel. Callers construct the object, call
 * SolveModel, read values, then call EndModel.
 */
using System;
using System.Collections.Generic;
using ILOG.CPLEX;
using ILOG.Concert;
using System.Linq;

namespace VNS_timelimited_shortversion
{
    class GapImprovement
    {

        public int I, J, K;
        double[] ej, tj, dj, Pj, rj, Tj;
        double[] deltaK;
        double deltaS;
        Cplex model;
        INumVar[,] Yjl;
        INumVar[] Ej;
        INumVar[] Cj;

        List<ICopyable> consprecedence;
        List<ICopyable> conscomplete1;
        List<ICopyable> conscomplete2;
        List<ICopyable> conscomplete3;
        List<ICopyable> conscomplete4;
        List<ICopyable> conscomplete5;


        /// <summary>
        /// Only jobs in jobassignment get C and E variables; other entries stay null, so later
        /// methods must index through that list. Each construction overwrites gapimprovement.lp in
        /// the working directory.
        /// </summary>
        public GapImprovement(Job[] data, List<int> jobassignment, int machine, double[, ,] xijk, double[] deltaks, double lastdelta, int numberofmachines, int numberofjobs, int numberofdeliverydates, double duration)
        {
            InitializeParameters(data, jobassignment, machine, xijk, deltaks, lastdelta, numberofmachines, numberofjobs, numberofdeliverydates);
            model = new Cplex();
            model.SetParam(Cplex.Param.TimeLimit, duration);
            model.SetParam(Cplex.Param.MIP.Tolerances.MIPGap,0);
            Yjl = new INumVar[J, J];
            Ej = new INumVar[J];
            Cj = new INumVar[J];
            foreach (int j in jobassignment)
            {
                for (int l = 0; l < J; l++)
                {
                    // Y is only meaningful for j before l in the list order, but a variable is
                    // made for every l; the unused ones never enter the model.
                    Yjl[j, l] = model.NumVar(0, 1, NumVarType.Bool, "Y_" + j + "_" + l + "_");
                }
            }

            foreach (int j in jobassignment)
            {
                Cj[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "C_" + j);
                Ej[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "E_" + j);

            }

            consprecedence = new List<ICopyable>();
            conscomplete1 = new List<ICopyable>();
            conscomplete2 = new List<ICopyable>();
            conscomplete3 = new List<ICopyable>();
            conscomplete4 = new List<ICopyable>();
            conscomplete5 = new List<ICopyable>();


            CreateConstraints(jobassignment, machine, xijk);
            CreateObjective(machine, jobassignment);
            model.ExportModel("gapimprovement.lp");
        }
        /// <summary>
        /// Only ej·Ej is minimised; tardiness is left out because it does not depend on Cj.
        /// </summary>
        void CreateObjective(int machine, List<int> jobassignment)
        {
            ILinearNumExpr Expression = model.LinearNumExpr();
            foreach (int j in jobassignment)
            {

                Expression.AddTerm(Ej[j], ej[j]);

            }
            model.AddObjective(ObjectiveSense.Minimize, Expression);
        }
        void CreateConstraints(List<int> jobassignment, int machine, double[, ,] xijk)
        {
            ILinearNumExpr expression;
            // For j1 before j2 in list order: with Y=1 this reads C[j2] >= C[j1] + P[j2]. With Y=0
            // it reads C[j2] - C[j1] >= P[j2] - deltaS, which is slack while the completion times
            // stay within deltaS. Example: deltaS = 100, P[j2] = 3, C[j1] = 40 and Y=1 force C[j2]
            // >= 43.
            for (int j1 = 0; j1 < jobassignment.Count; j1++)
            {
                for (int j2 = j1 + 1; j2 < jobassignment.Count; j2++)
                {
                    expression = model.LinearNumExpr();
                    expression.AddTerm(Cj[jobassignment[j2]], 1);
                    expression.AddTerm(Cj[jobassignment[j1]], -1);
                    expression.AddTerm(Yjl[jobassignment[j1], jobassignment[j2]], -deltaS);
                    double b = -1 * deltaS + Pj[jobassignment[j2]];
                    conscomplete1.Add(model.AddGe(expression, b));

                }
            }
            // Mirror of the block above: with Y=0 it forces C[j1] >= C[j2] + P[j1], and with Y=1
            // deltaS relaxes it. Together the blocks keep any two jobs on the machine from
            // overlapping.
            for (int j1 = 0; j1 < jobassignment.Count; j1++)
            {
                for (int j2 = j1 + 1; j2 < jobassignment.Count; j2++)
                {
                    expression = model.LinearNumExpr();
                    expression.AddTerm(Cj[jobassignment[j1]], 1);
                    expression.AddTerm(Cj[jobassignment[j2]], -1);
                    expression.AddTerm(Yjl[jobassignment[j1], jobassignment[j2]], deltaS);
                    double b = Pj[jobassignment[j1]];
                    conscomplete2.Add(model.AddGe(expression, b));
                }
            }
            // A job cannot finish before its ready time plus its processing time.
            foreach (int j in jobassignment)
            {
                expression = model.LinearNumExpr();
                expression.AddTerm(Cj[j], 1);
                double b = Pj[j] + rj[j];
                conscomplete3.Add(model.AddGe(expression, b));
            }
            // Each job must finish by its assigned date, and 0.9 reads the solved binary robustly.
            // A job with no entry above 0.9 gets no upper bound here and no earliness row below.
            for (int k = 0; k < K; k++)
            {
                foreach (int j in jobassignment)
                {
                    if (xijk[machine, j, k] > 0.9)
                    {
                        expression = model.LinearNumExpr();
                        expression.AddTerm(Cj[j], 1);
                        double d = deltaK[k];
                        conscomplete4.Add(model.AddLe(expression, d));
                    }
                }
            }
            // Ej appears only in these rows and the objective, so with a positive ej minimisation
            // drives it to max(0, deltaK[k] - C[j]).
            for (int k = 0; k < K; k++)
            {
                foreach (int j in jobassignment)
                {
                    if (xijk[machine, j, k] > 0.9)
                    {
                        expression = model.LinearNumExpr();
                        expression.AddTerm(Cj[j], 1);
                        expression.AddTerm(Ej[j], 1);
                        conscomplete5.Add(model.AddGe(expression, deltaK[k]));
                    }
                }
            }

        }
        /// <summary>
        /// Tj is the largest max(x·deltaK[k] - dj, 0) over the dates. Example: an x row of {0, 1},
        /// deltaK = {10, 20} and dj = 15 give temp = {0, 5} and Tj = 5. Every temp entry is
        /// rewritten per job; with K = 0, Max on the empty array throws.
        /// </summary>
        void InitializeParameters(Job[] jobdata, List<int> jobs, int machine, double[,,] xijk, double[] deldates, double lastdeldate, int nomachines, int nojobs, int nodeldates)
        {
            deltaS = lastdeldate;
            I = nomachines;
            J = nojobs;
            K = nodeldates;
            rj = new double[J];
            ej = new double[J];
            tj = new double[J];
            Pj = new double[J];
            dj = new double[J];
            for (int j = 0; j < J; j++)
            {
                rj[j] = jobdata[j].readytime;
                ej[j] = jobdata[j].earlypenalty;
                tj[j] = jobdata[j].tardypenalty;
                Pj[j] = jobdata[j].processingtime;
                dj[j] = jobdata[j].duedate;

            }
            // Keeps a reference to the caller's array.
            deltaK = deldates;
            Tj = new double[J];
            double[] temp = new double[K];
            
            for (int j = 0; j < J; j++)
            {
               for (int k = 0; k < K; k++)
                {
                    temp[k] = Math.Max(xijk[machine,j,k]* deltaK[k] - dj[j],0);
                  
                }
               Tj[j] = temp.Max();
            }
          
        }
        public Cplex.Status SolveModel()
        {
            model.SetOut(null);
            model.SetWarning(null);
            model.Solve();
            Cplex.Status status = model.GetStatus();
            return status;

        }
        /// <summary>
        /// Sums tj·Tj over every job index, so it relies on Tj being 0 for jobs whose xijk row for
        /// this machine is all zero, which holds when their due dates are non-negative.
        /// </summary>
        public double GetObjectiveValueofModel()
        {
            double objgap = model.GetObjValue();
            for (int j = 0;  j < J; j++)
            {
                objgap = objgap + tj[j] * Tj[j];
            }
            return  objgap;
            
        }

        /// <summary>
        /// Valid only for jobs in the machine's list; other jobs have no variable.
        /// </summary>
        public double GetCjvalue(int j)
        {
            double completiontime = model.GetValue(Cj[j]);
            return completiontime;
        }

        /// <summary>
        /// The array must list the jobs in the constructor's order, since the index comparison
        /// picks which Y variables exist. A result of Y[j,l] = 1 means j precedes l.
        /// </summary>
        public double[,] GetYjlvalues(int[] jobassignment)
        {
            double[,] Yjlvalues = new double[J, J];
            foreach (int j in jobassignment)
            {
                for (int l = 0; l < J; l++)
                {
                    // Only pairs with j before l in the list are in the model; the others stay 0.
                    if (Array.IndexOf(jobassignment, l) > Array.IndexOf(jobassignment, j))
                        Yjlvalues[j, l] = model.GetValue(Yjl[j, l]);
                }
            }
            return Yjlvalues;
        }

        public void EndModel()
        {
            model.End();
        }


    }


}
