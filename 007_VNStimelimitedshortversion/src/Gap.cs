/*
 * Builds and solves a CPLEX binary model that gives each job already placed on a machine one
 * delivery date. Job j on machine i may use date k only when cij is at most deltaK[k] plus 0.001.
 * Only those cells of Xijk get a variable; the rest stay null. Constraints make each placed job
 * take exactly one date and cap the summed job size per date at V, while the objective adds
 * weighted earliness and tardiness. Callers construct the object, call SolveModel, read results
 * through the getters, then call EndModel.
 */
using ILOG.CPLEX;
using ILOG.Concert;
using System;
using System.Collections.Generic;

namespace VNS_timelimited_shortversion
{
    class GAP

    {
        public int I, J, K;
        double[,,] Eijk, Tijk; 
        double[,] cij;
        double[] ej, tj, Vj, dj;
        double V;
        double[] deltaK;
        double deltaS;
        Cplex modelgap;
        INumVar[,,] Xijk;
        List<ICopyable> consAssignment;
        List<ICopyable> consvehicle;

        /// <summary>
        /// Variables must exist before CreateConstraints and CreateObjective read them. Each
        /// construction overwrites Gap.lp in the working directory.
        /// </summary>
        public GAP(Job[] data, List<int>[] jobassignment, double[,] completiontimes, double[] deltaks, double lastdelta, int numberofmachines, int numberofjobs, int numberofdeliverydates, double vehiclecapacity, double duration )
 
        {
            InitializeParameters(data, jobassignment, completiontimes, deltaks, lastdelta,numberofmachines, numberofjobs, numberofdeliverydates, vehiclecapacity);
            modelgap = new Cplex();
            modelgap.SetParam(Cplex.Param.TimeLimit, duration);
            // A relative gap of 0 makes the solver search until it proves optimality or the time
            // limit ends the run.
            modelgap.SetParam(Cplex.Param.MIP.Tolerances.MIPGap, 0);
            Xijk = new INumVar[I, J, K];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j <J; j++ )
                {
                    for (int k = 0; k< K; k++)
                    {

                        // Every loop in this class repeats this eligibility test; if one loop's
                        // test differed, it would reach a null variable.
                        if (jobassignment[i].Contains(j) && cij[i, j] <= deltaK[k] + 0.001)
                        {
                            Xijk[i, j, k] = modelgap.NumVar(0, 1, NumVarType.Bool, "X_" + j + "_" + k);
                             
                        }
                       
                    }
                 }
            }

            consAssignment = new List<ICopyable>();
            consvehicle = new List<ICopyable>();
            CreateConstraints(jobassignment);
            CreateObjective(jobassignment);
            modelgap.ExportModel("Gap.lp");
        
        }


        /// <summary>
        /// Precomputes, for each eligible cell, tardiness max(deltaK[k] - dj, 0) and earliness
        /// max(deltaK[k] - cij, 0); other cells stay 0. Example: deltaK = {10, 20}, cij = 12, dj =
        /// 15 leaves k=0 ineligible (12 &gt; 10.001) and gives T = 5 and E = 8 for k=1.
        /// </summary>
        void InitializeParameters(Job[] jobdata, List<int>[] jobs, double[,] completion, double[] deldates, double lastdeldate, int nomachines, int nojobs, int nodeldates, double vehiclecap)
        {
            deltaS = lastdeldate ; 
            I = nomachines;
            J = nojobs;
            K = nodeldates;
            V = vehiclecap;
            Vj = new double[J];
            dj = new double[J];
            ej = new double[J];
            tj = new double[J];
            
            for (int j = 0; j < J; j++)
            {
                Vj[j] = jobdata[j].jobsize;
                dj[j] = jobdata[j].duedate;
                ej[j] = jobdata[j].earlypenalty;
                tj[j] = jobdata[j].tardypenalty;

            }

            // The caller's array is shared, not copied.
            deltaK = deldates;
            Tijk = new double[I, J, K];
            Eijk = new double[I, J, K];
            // Also shares the caller's array.
            cij = completion;
            for (int i = 0; i < I; i++)
            {
               for (int j = 0; j < J; j++)
                {
                   for (int k = 0; k < K; k++)
                    {
                        if (jobs[i].Contains(j) && cij[i, j] <= deltaK[k] + 0.001 )
                        { 
                            Tijk[i,j,k] = Math.Max(deltaK[k] - dj[j], 0);
                            
                        }
                     }
                 } 
            }
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (jobs[i].Contains(j) && cij[i,j] <= deltaK[k] + 0.001 )
                        { 
                        Eijk[i, j, k] = Math.Max(deltaK[k] - cij[i, j], 0);
                        
                        }
                    }
                   
                }
            }
            
        }
        /// <summary>
        /// A job whose completion time is past every date gets an empty sum set equal to 1, which
        /// makes the whole model infeasible.
        /// </summary>
        void CreateConstraints(List<int>[] jobs)
        {
            ILinearNumExpr Expression;
            for (int i = 0; i<I; i++)
            {
                for (int j = 0; j <J; j++ )
                {
                    if (jobs[i].Contains(j))
                    { 
                        Expression = modelgap.LinearNumExpr();
                        for (int k =0; k< K; k++)
                        {
                            if (cij[i, j] <= deltaK[k] + 0.001)
                            {
                                Expression.AddTerm(Xijk[i, j, k], 1);
                            }
                         }

                        consAssignment.Add(modelgap.AddEq(Expression, 1, "assg" + i + "_" + j));
                   
                    }
                }
               
               
            }
            for (int k = 0; k < K; k++)
            {
                Expression = modelgap.LinearNumExpr();
               for (int i = 0; i<I; i++ )
                {
                    for (int j = 0; j<J; j++)
                    {
                        if (jobs[i].Contains(j) && cij[i,j] <= deltaK[k] + 0.001)
                        {
                        Expression.AddTerm(Xijk[i, j, k], Vj[j]);
                        }
                    
                    }
                    // Expression is not reset between machines, so the row added after machine i
                    // sums machines 0..i. The row after the last machine caps the total size
                    // delivered at date k.
                    consvehicle.Add(modelgap.AddLe(Expression, V, "cl" + k + "_" + i));
                    
                }
            }
        }
        /// <summary>
        /// Each variable costs ej times its earliness plus tj times its tardiness at that date, so
        /// a job's cost depends only on its chosen date.
        /// </summary>
        void CreateObjective(List<int>[] jobs)
        {
            ILinearNumExpr Expression = modelgap.LinearNumExpr();
            
            for (int i = 0; i < I; i++)
            {
                        for (int j = 0; j < J; j++)
                        {
                    for (int k = 0; k < K; k++)
                    {

                         if (jobs[i].Contains(j) && cij[i, j] <= deltaK[k] + 0.001)
            {
                            Expression.AddTerm(Xijk[i, j, k], ej[j] * Eijk[i, j, k] + tj[j] * Tijk[i, j, k]);
                        }
                    }
                }
            }
             
            modelgap.AddObjective(ObjectiveSense.Minimize, Expression);
        }
        /// <summary>
        /// Check the returned status before reading values; objective and variable queries need a
        /// solution.
        /// </summary>
        public Cplex.Status SolveModel()
        {
            modelgap.SetOut(null);
            modelgap.SetWarning(null);
            modelgap.Solve();
            Cplex.Status status = modelgap.GetStatus();
            return status;
        }
        public double GetObjectiveValueofModel()
        {
            return modelgap.GetObjValue();

        }
        public void EndModel()
        {
            modelgap.End();
        }
        /// <summary>
        /// Ineligible cells stay 0. Solved values may sit slightly off 0 or 1, so readers compare
        /// against a threshold, as GapImprovement does with 0.9.
        /// </summary>
        public double[,,] GetgapXijk(List<int>[] jobs)
        {
            double[,,] gapXijk = new double[I,J,K];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (jobs[i].Contains(j) && cij[i, j] <= deltaK[k] + 0.001)
                        {
                            gapXijk[i, j, k] = modelgap.GetValue(Xijk[i, j, k]);
                        }

                    }
                }
            }
           return gapXijk;

        }
        /// <summary>
        /// Returns the solver's best bound, which equals the objective only when the search
        /// finished.
        /// </summary>
        public double GetBestObj()
        {
            return modelgap.GetBestObjValue();
        }


    }
}
