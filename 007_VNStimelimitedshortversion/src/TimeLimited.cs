/*
 * Builds and solves a CPLEX mixed-integer model that puts each job on one machine and one delivery
 * date while minimizing weighted earliness plus tardiness. The constructor first copies the job
 * data into parallel arrays. It then creates the variables, adds the constraints and the
 * objective, and writes the model to Model1.lp. Callers then run SolveModel and read results
 * through the getters, which read the solver's solution and so belong after SolveModel and before
 * EndModel releases the engine. Every use of Xijk repeats the test Pj[j] + rj[j] <= deltaK[k],
 * because only those slots are ever created.
 */
using System.Collections.Generic;
using ILOG.Concert;
using ILOG.CPLEX;

namespace VNS_timelimited_shortversion
{
    class TimeLimited
    {
        #region Parameters and variables

        public int I; //Number of machines
        public int J; //Number of jobs
        public int K; //Number of deliveries

        private double[] ej; //Earliness penalty
        private double[] tj; //Tardiness penalty
        private double[] dj; //Due-date
        private double[] Pj; //Processing time
        private double[] Vj; //Job size
        private double[] rj; // The ready time of the job is equal to the time at which the job is received at the warehouse.
        private double V; //Truck capacity
        private double[] deltaK; //deltaK is the time of each delivery date.
        /// <summary>
        /// Besides feeding the constraints, deltaS serves as the big-M that switches the completion
        /// and delivery-date constraints on or off.
        /// </summary>
        private double deltaS; //Time to process each job and deliver it to the customer.
        private double maxp; //maximum processing time of a job

        private Cplex model;

        /// <summary>
        /// Holds a binary only where job j can be finished by date k (rj + Pj &lt;= deltaK[k]);
        /// every other slot stays null, so any loop reading it must apply the same test.
        /// </summary>
        private INumVar[,,] Xijk;
        /// <summary>
        /// Only pairs with j &lt; l appear in constraints; a value of 1 orders j before l on a
        /// shared machine, and 0 orders l before j.
        /// </summary>
        private INumVar[,] Yjl;
        private INumVar[] Tj;
        private INumVar[] Ej;
        private INumVar[] Cj;

        /// <summary>
        /// Each list keeps the handles that CreateConstraints returns for one constraint family, in
        /// the order they were added.
        /// </summary>
        List<ICopyable> consAssignment; //All jobs constraint
        List<ICopyable> consTardGtzero;
        List<ICopyable> consTardDef; //Tardiness definition constraint
        List<ICopyable> consvehicle; //Vehicle constraint
        List<ICopyable> consprecedence; //Precedence constraint
        List<ICopyable> conscomplete1; //Completion time constraint 1
        List<ICopyable> conscomplete2; //Completion time constraint 2
        List<ICopyable> conscomplete3;
        List<ICopyable> conscomplete4;
        List<ICopyable> conscomplete5;

        #endregion


        public TimeLimited(Job[] jobarray, double lastdelivery, double maxpmaximumprocessingtime, int numberofmachines, int numberofjobs,
            int numberofdeliverydates, double truckcapacity, double[] deliverydates)
        {
            InitializeParameters(jobarray, lastdelivery, maxpmaximumprocessingtime, numberofmachines, numberofjobs, numberofdeliverydates, truckcapacity, deliverydates);

            model = new Cplex();
            // CPLEX measures this limit in seconds, so a run stops after 180 s with whatever
            // solution and bound it has reached.
            model.SetParam(Cplex.Param.TimeLimit, 180); //sets the global time limit of the optimization engine
            model.SetParam(Cplex.Param.MIP.Tolerances.MIPGap, 0); //sets the relative tolerance on the gap between best integer objective and the objective of the best node remaining to 0. When this difference is <= the tolerance, the mixed integer optimization stops.

            Xijk = new INumVar[I, J, K];
            Yjl = new INumVar[J, J];
            Tj = new INumVar[J];
            Ej = new INumVar[J];
            Cj = new INumVar[J];

            #region Variable Initialization

            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        // Skipping dates the job cannot reach keeps the model smaller; for
                        // example, rj = 2 and Pj = 5 rule out any date earlier than 7.
                        if (Pj[j] + rj[j] <= deltaK[k])
                        {
                            Xijk[i, j, k] = model.NumVar(0, 1, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);
                        }
                    }
                }
            }

            for (int j = 0; j < J; j++)
            {
                for (int l = 0; l < J; l++)
                {
                    // Binaries are created for every ordered pair, including j >= l and j == l,
                    // although the constraints only use j < l.
                    Yjl[j, l] = model.NumVar(0, 1, NumVarType.Bool, "Y_" + j + "_" + l + "_");
                }
            }

            for (int j = 0; j < J; j++)
            {
                Cj[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "C_" + j);
                Ej[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "E_" + j);
                Tj[j] = model.NumVar(0, double.PositiveInfinity, NumVarType.Float, "T_" + j);
            }
            #endregion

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

            // The constraints and objective need every variable array and constraint list already
            // filled, so this call order must hold.
            CreateConstraints();
            CreateObjective();
            // Every construction writes to the same file name in the working directory and
            // replaces any earlier export.
            model.ExportModel("Model1.lp");
        }

        private void InitializeParameters(Job[] jobarray, double lastdelivery, double maxpmaximumprocessingtime, int numberofmachines, int numberofjobs,
            int numberofdeliverydates, double truckcapacity, double[] deliverydates)
        {
            // The field keeps the value exactly as passed, with nothing derived from it.
            deltaS = lastdelivery;
            maxp = maxpmaximumprocessingtime;
            I = numberofmachines;
            J = numberofjobs;
            K = numberofdeliverydates;
            V = truckcapacity;
            Vj = new double[J];
            rj = new double[J]; 
            ej = new double[J];
            tj = new double[J];
            Pj = new double[J];
            dj = new double[J];
            // Reads the first J entries, so jobarray must hold at least numberofjobs jobs.
            for (int i = 0; i < J; i++)
            {
                Vj[i] = jobarray[i].jobsize;
                rj[i] = jobarray[i].readytime;
                ej[i] = jobarray[i].earlypenalty;
                tj[i] = jobarray[i].tardypenalty;
                Pj[i] = jobarray[i].processingtime;
                dj[i] = jobarray[i].duedate;
            }

            // The caller's array is stored by reference, and it needs at least K entries.
            deltaK = deliverydates; 
        }

        private void CreateConstraints()
        {
            ILinearNumExpr expr;
            //1 All jobs constraint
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
                // Each job gets exactly one (machine, date) pair. A job that fits no date leaves
                // an empty sum set equal to 1, which makes the model infeasible.
                consAssignment.Add(model.AddEq(expr, 1));
            }
            //2 Tardiness definition 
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
                // Since only one X term is 1, this reads Tj >= chosen date - due date; for
                // example, date 10 and due date 7 force Tj >= 3, while the zero lower bound and
                // the minimized penalty keep Tj at max(0, date - due).
                consTardDef.Add(model.AddLe(expr, dj[j]));
            }
            //3 Vehicular constraint
            for (int k = 0; k < K; k++)
            {
                expr = model.LinearNumExpr();

                for (int j = 0; j < J; j++)
                {
                    if (Pj[j] + rj[j] <= deltaK[k])
                    {
                        for (int i = 0; i < I; i++)
                        {
                            expr.AddTerm(Xijk[i, j, k], Vj[j]);
                        }
                    }
                }
                // The sizes of all jobs sent on date k, summed over every machine, must fit in one
                // truck of capacity V.
                consvehicle.Add(model.AddLe(expr, V));
            }
            //4 Precedence constraints 
            for (int j = 0; j < J - 1; j++)
            {
                for (int l = j + 1; l < J; l++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        expr = model.LinearNumExpr();
                        for (int k = 0; k < K; k++)
                        {
                            if (Pj[j] + rj[j] <= deltaK[k])
                            {
                                expr.AddTerm(Xijk[i, j, k], 1);
                            }
                        }
                        for (int k = 0; k < K; k++)
                        {
                            if (Pj[l] + rj[l] <= deltaK[k])
                            {
                                for (int x = 0; x < I; x++)
                                {
                                    if (x != i)
                                    {
                                        expr.AddTerm(Xijk[x, l, k], 1);
                                    }
                                }
                            }
                        }

                        expr.AddTerm(Yjl[j, l], 1);

                        // If job j is on machine i and job l is on some other machine, the first
                        // two sums are 1 each, which forces Yjl to 0. When both jobs share machine
                        // i, the second sum is 0 and Yjl is left free.
                        consprecedence.Add(model.AddLe(expr, 2));
                    }
                }
            }
            //5 Completion time constraint
            for (int j = 0; j < J - 1; j++)
            {
                for (int l = j + 1; l < J; l++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        expr = model.LinearNumExpr();
                        expr.AddTerm(Cj[l], 1);
                        expr.AddTerm(Cj[j], -1);
                        expr.AddTerm(Yjl[j, l], -deltaS);
                        for (int k = 0; k < K; k++)
                        {
                            if (Pj[j] + rj[j] <= deltaK[k])
                            {
                                expr.AddTerm(Xijk[i, j, k], -deltaS);
                            }
                        }
                        for (int k =0; k < K; k++)
                        {
                            if (Pj[l] + rj[l] <= deltaK[k])
                            {
                                expr.AddTerm(Xijk[i, l, k], -deltaS);
                            }
                        }
                        // When both jobs are on machine i and Yjl = 1, all three deltaS terms are
                        // active and the constraint reduces to Cl >= Cj + Pl. Each missing term
                        // relaxes it by deltaS; with Yjl = 0 it becomes Cl >= Cj + Pl - deltaS.
                        var RHS = -3 * deltaS + Pj[l];
                        conscomplete1.Add(model.AddGe(expr, RHS));
                    }
                }
            }
            //6 Completion time constraint 2
            for (int j = 0; j < J - 1; j++)
            {
                for (int l = j + 1; l < J; l++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        expr = model.LinearNumExpr();
                        expr.AddTerm(Cj[j], 1);
                        expr.AddTerm(Cj[l], -1);
                        expr.AddTerm(Yjl[j, l], deltaS);
                        for (int k = 0; k < K; k++)
                        {
                            if (Pj[j] + rj[j] <= deltaK[k])
                            {
                                expr.AddTerm(Xijk[i, j, k], -deltaS);
                            }
                        }
                        for (int k = 0; k < K; k++)
                        {
                            if (Pj[l] + rj[l] <= deltaK[k])
                            {
                                expr.AddTerm(Xijk[i, l, k], -deltaS);
                            }
                        }
                        // This mirrors the previous family. When both jobs are on machine i and
                        // Yjl = 0, it gives Cj >= Cl + Pj. With Yjl = 1 the +deltaS term relaxes
                        // it to Cj >= Cl + Pj - deltaS, so exactly one sequencing direction binds
                        // per shared pair.
                        var RHS = -2 * deltaS + Pj[j];
                        conscomplete2.Add(model.AddGe(expr, RHS));
                    }
                }
            }
            //7  Completion time constraint 1 for all jobs
            for (int j = 0; j < J; j++)
            {
                expr = model.LinearNumExpr();
                expr.AddTerm(Cj[j], 1);
                var RHS = Pj[j] + rj[j];
                // No job can finish before it is ready and processed; for example, rj = 2 and Pj =
                // 5 give Cj >= 7.
                conscomplete3.Add(model.AddGe(expr, RHS));
            }
            //8 a job delivered on a date must be completed by that delivery date
            for (int k = 0; k < K; k++)
            {
                for (int j = 0; j < J; j++)
                {
                    expr = model.LinearNumExpr();
                    if (Pj[j] + rj[j] <= deltaK[k])
                    {
                        expr.AddTerm(Cj[j], 1);
                        for (int i = 0; i < I; i++)
                        {
                            expr.AddTerm(Xijk[i, j, k], deltaS);
                        }
                        var RHS = deltaK[k] + deltaS;
                        // When the job ships on date k, the deltaS terms cancel and Cj <=
                        // deltaK[k]. Otherwise the bound is loosened to deltaK[k] + deltaS.
                        conscomplete4.Add(model.AddLe(expr, RHS));
                    }
                }
            }

            for (int k = 0; k < K; k++)
            {
                for (int j = 0; j < J; j++)
                {
                    expr = model.LinearNumExpr();
                    if (Pj[j] + rj[j] <= deltaK[k])
                    {
                        expr.AddTerm(Cj[j], 1);
                        expr.AddTerm(Ej[j], 1);
                        for (int i = 0; i < I; i++)
                        {
                            expr.AddTerm(Xijk[i, j, k], -deltaK[k]);
                        }
                        // When the job ships on date k, this gives Ej >= deltaK[k] - Cj; for
                        // example, date 10 and completion 6 force Ej >= 4. On any other date it
                        // reads Ej >= -Cj, which always holds.
                        conscomplete5.Add(model.AddGe(expr, 0));
                    }
                }
            }
        }

        private void CreateObjective()
        {
            ILinearNumExpr expr = model.LinearNumExpr();
            for (int j = 0; j < J; j++)
            {
                expr.AddTerm(Tj[j], tj[j]);
                expr.AddTerm(Ej[j], ej[j]);
            }
            // Because tardiness and earliness are only bounded from below, this minimization
            // drives each one down to its tightest bound when its penalty is positive.
            model.AddObjective(ObjectiveSense.Minimize, expr);
        }

        public Cplex.Status SolveModel()
        {

            // The time limit and a zero MIP gap mean Solve ends either at a proven optimum or when
            // 180 s have passed. The returned status tells the two cases apart, and the boolean
            // result of Solve is not used.
            model.Solve();
            var isolved = model.GetStatus();
            return isolved;
        }

        public double GetObjectiveValueofModel()
        {
            return model.GetObjValue();
        }

        public void EndModel()
        {
            // Frees the native CPLEX engine; no getter may be called on this instance afterwards.
            model.End();
        }

        internal double[,,] GetXijVariables()
        {
            double[,,] vars = new double[I, J, K];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (Pj[j] + rj[j] <= deltaK[k])
                        {
                            vars[i, j, k] = model.GetValue(Xijk[i, j, k]);
                        }
                    }
                }
            }
            return vars;
        }

        internal double[,] GetYjlVariables()
        {
            double[,] vars = new double[J, J];
            // Only the upper triangle j < l is read. Every other entry, including the diagonal,
            // stays 0 in the result.
            for (int j = 0; j < J - 1; j++)
            {
                for (int l = j + 1; l < J; l++)
                {
                    vars[j, l] = model.GetValue(Yjl[j, l]);
                }
            }
            return vars;
        }

        internal double[] GetCompletionTimes()
        {
            double[] vars = new double[J];
            for (int j = 0; j < J; j++)
            {
                vars[j] = model.GetValue(Cj[j]);
            }
            return vars;
        }

        public double GetBestObj()
        {
            // Returns the best bound proven so far. Comparing it with GetObjectiveValueofModel
            // shows how far a time-limited solution may be from optimal.
            return model.GetBestObjValue();
        }
        public double GetGap()
        {
            // This is the relative gap between the incumbent objective and the best bound. Because
            // the gap tolerance is 0, a nonzero value here means the run ended on the time limit.
            return model.GetMIPRelativeGap();
        }
    }
}
