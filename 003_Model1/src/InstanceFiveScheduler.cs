/*
 * Builds and solves the same CPLEX scheduling model for a single instance whose files sit in the
 * fixed relative folder Instances/Ins5. Jobs are assigned to a vehicle and delivery, sequenced,
 * and charged weighted earliness and tardiness. Everything happens in the constructor in a set
 * order: InitializeParameters5 fixes the counts and loads the data, the arrays and variables are
 * sized from those counts, the constraint groups and objective are added, and run5.lp is exported.
 * SolveModel, the getters and EndModel are meant to be called afterwards, with EndModel last.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System.Collections.Generic;

using System;

namespace Model1
{
    class InstanceFiveScheduler
    {
        //model parameters
        public Int32 VehicleCount, JobCount, DeliveryCount;

        /// <summary>
        /// Job-indexed inputs of length JobCount: earliness and tardiness weights, due dates,
        /// processing times, sizes checked against V, and ready times.
        /// </summary>
        double[] ej;
        double[] tj;
        double[] dj;
        double[] Pj;
        double[] Vj;
        double[] rj;
        double V; // vehicle's capacity
        double[] deltaK;  // delivery times
        /// <summary>
        /// Both big-M values are 999; a row relaxed by them only leaves other schedules free while
        /// the time gaps it compares stay under 999.
        /// </summary>
        double deltaS;
        double maxp;
        // Variables of the model

        Cplex model;


        /// <summary>
        /// Xijk[i, j, k] = 1 puts job j on vehicle i in delivery k; with one vehicle, i is always
        /// 0.
        /// </summary>
        INumVar[,,] Xijk;

        /// <summary>
        /// Only entries with j &lt; l are used; Yjl = 1 puts l after j, 0 puts j after l.
        /// </summary>
        INumVar[,] Yjl;

        /// <summary>
        /// Tardiness, earliness and completion time per job, all continuous and bounded below by 0.
        /// </summary>
        INumVar[] Tj;
        INumVar[] Ej;
        INumVar[] Cj;

        //constraints of the model
        private List<ICopyable> consAssignment;
        /// <summary>
        /// The lists receive the constraint objects from CreateConstraints, one list per group, in
        /// the order they are added.
        /// </summary>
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
        /// Reads no arguments because the instance folder is fixed; the read must precede array
        /// creation because it sets the sizes, and Solve gets a 3600-second limit.
        /// </summary>
        public InstanceFiveScheduler()
        {
            InitializeParameters5();
            model = new Cplex();
            model.SetParam(Cplex.DoubleParam.TiLim, 3600);

            Xijk = new INumVar[VehicleCount, JobCount, DeliveryCount];
            Yjl = new INumVar[JobCount, JobCount];
            Tj = new INumVar[JobCount];
            Ej = new INumVar[JobCount];
            Cj = new INumVar[JobCount];


            for (int i = 0; i < VehicleCount; i++)
            {
                for (int j = 0; j < JobCount; j++)
                {
                    for (int k = 0; k < DeliveryCount; k++)
                    {
                        Xijk[i, j, k] = model.NumVar(0, 1, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);
                    }

                }
            }
            for (int j = 0; j < JobCount; j++)
            {
                for (int l = 0; l < JobCount; l++)
                {
                    Yjl[j, l] = model.NumVar(0, 1, NumVarType.Bool, "Y_" + j + "_" + l + "_");
                }
            }
            for (int j = 0; j < JobCount; j++)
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
            CreateConstraints();
            CreateObjective();

            // Export comes after the objective so run5.lp, relative to the working directory,
            // shows every row.
            model.ExportModel("run5.lp");
        }

        /// <summary>
        /// Sets 1 vehicle, 10 jobs, 7 deliveries and capacity 5, then reads one value per line from
        /// Instances/Ins5. A file with fewer lines than needed makes double.Parse throw on the null
        /// line; parsing uses the current culture.
        /// </summary>
        private void InitializeParameters5()
        {
            deltaS = 999;
            maxp = 999;


            VehicleCount = 1;
            JobCount = 10;
            DeliveryCount = 7;
            V = 5;



            this.Vj = new double[JobCount];
            using System.IO.TextReader textReaderVj = new System.IO.StreamReader(@"Instances/Ins5/jobsize.txt");

            string strVj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strVj = textReaderVj.ReadLine();
                this.Vj[j] = double.Parse(strVj);

            }

            this.rj = new double[JobCount];
            using System.IO.TextReader textReaderrj = new System.IO.StreamReader(@"Instances/Ins5/readytime.txt");


            string strrj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strrj = textReaderrj.ReadLine();
                this.rj[j] = double.Parse(strrj);
            }

            this.ej = new double[JobCount];
            // Opened without using and closed explicitly, then the same variable is reused for
            // tardypenalty.txt.
            System.IO.TextReader textReaderej = new System.IO.StreamReader(@"Instances/Ins5/earlypenalty.txt");

            string strej = "";
            for (int j = 0; j < JobCount; j++)
            {

                strej = textReaderej.ReadLine();
                this.ej[j] = double.Parse(strej);
            }

            textReaderej.Close();
            textReaderej = new System.IO.StreamReader(@"Instances/Ins5/tardypenalty.txt");

            this.tj = new double[JobCount];
            for (int j = 0; j < JobCount; j++)
            {

                strej = textReaderej.ReadLine();
                this.tj[j] = double.Parse(strej);
            }
            textReaderej.Close();


            this.Pj = new double[JobCount];
            using System.IO.TextReader textReaderPj = new System.IO.StreamReader(@"Instances/Ins5/ProcessingTime.txt");

            string strPj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strPj = textReaderPj.ReadLine();
                this.Pj[j] = double.Parse(strPj);
            }


            this.dj = new double[JobCount];
            using System.IO.TextReader textReaderdJ = new System.IO.StreamReader(@"Instances/Ins5/DueDate.txt");

            string strdj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strdj = textReaderdJ.ReadLine();
                this.dj[j] = double.Parse(strdj);
            }

            // Seven delivery times, one per slot, serving as both completion deadlines and
            // earliness and tardiness reference points.
            this.deltaK = new double[DeliveryCount];
            using System.IO.TextReader textReaderdeltaK = new System.IO.StreamReader(@"Instances/Ins5/DelDates.txt");

            string strdeltaK = "";
            for (int k = 0; k < DeliveryCount; k++)
            {

                strdeltaK = textReaderdeltaK.ReadLine();
                this.deltaK[k] = double.Parse(strdeltaK);
            }




        }

        /// <summary>
        /// Adds the ten constraint groups; the completion groups switch on and off through maxp and
        /// deltaS terms.
        /// </summary>
        private void CreateConstraints()
        {
            ILinearNumExpr expr;
            int l, k, j, i, p;


            ////1st constr 
            for (j = 0; j < JobCount; j++)
            {

                // With one vehicle this is the sum of X over seven deliveries equalling 1, so each
                // job picks one delivery.
                expr = model.LinearNumExpr();
                for (i = 0; i < VehicleCount; i++)
                {
                    for (k = 0; k < DeliveryCount; k++)
                    {
                        expr.AddTerm(Xijk[i, j, k], 1);
                    }

                }
                consAssignment.Add(model.AddEq(expr, 1));
            }

            //2nd constr    tardiness>=0 
            for (j = 0; j < JobCount; j++)
            {


                expr = model.LinearNumExpr();
                expr.AddTerm(Tj[j], 1);

                consTardGtzero.Add(model.AddGe(expr, 0));

            }

            //3rd constr   Tardiness def.
            for (j = 0; j < JobCount; j++)
            {

                // Tj ≥ chosen delivery time − dj: delivery at 25 and due date 21 gives Tj ≥ 4.
                expr = model.LinearNumExpr();
                for (i = 0; i < VehicleCount; i++)
                {
                    for (k = 0; k < DeliveryCount; k++)
                    {
                        expr.AddTerm(Xijk[i, j, k], deltaK[k]);
                    }

                }
                expr.AddTerm(Tj[j], -1);
                consTardDef.Add(model.AddLe(expr, dj[j]));

            }

            //4th constr.   Vehicle can't carry a job part exceeds the capacity  
            for (k = 0; k < DeliveryCount; k++)
            {

                // The capacity row for delivery k: sizes 1, 1 and 3 reach 5 and fit; adding
                // another job of size 1 breaks it.
                expr = model.LinearNumExpr();
                for (j = 0; j < JobCount; j++)
                {
                    for (i = 0; i < VehicleCount; i++)
                    {
                        expr.AddTerm(Xijk[i, j, k], Vj[j]);
                    }

                }
                consvehicle.Add(model.AddLe(expr, V));

            }

            //5th constr  precedence   -----   
            for (j = 0; j < JobCount - 1; j++)
            {
                for (l = j + 1; l < JobCount; l++)
                {
                    for (i = 0; i < VehicleCount; i++)
                    {
                        // With one vehicle both jobs are always on vehicle 0, so the row becomes 1
                        // + 1 − 1 + Yjl ≤ 2, i.e. Yjl ≤ 1, and never restricts Yjl here.
                        expr = model.LinearNumExpr();
                        for (k = 0; k < DeliveryCount; k++)
                        {
                            expr.AddTerm(Xijk[i, j, k], 1);
                        }
                        for (k = 0; k < DeliveryCount; k++)
                        {
                            for (p = 0; p < VehicleCount; p++)
                            {
                                expr.AddTerm(Xijk[p, l, k], 1);
                            }
                            expr.AddTerm(Xijk[i, l, k], -1);
                        }
                        expr.AddTerm(Yjl[j, l], 1);

                        consprecedence.Add(model.AddLe(expr, 2));
                    }

                }
            }


            //6th constr
            for (j = 0; j < JobCount - 1; j++)
            {
                for (l = j + 1; l < JobCount; l++)
                {
                    for (i = 0; i < VehicleCount; i++)
                    {
                        // Cl − Cj ≥ Pl − maxp·(3 − Yjl − aj − al); on one vehicle aj = al = 1, so
                        // Yjl = 1 gives Cl ≥ Cj + Pl, e.g. Cj = 8, Pl = 5 gives Cl ≥ 13.
                        expr = model.LinearNumExpr();
                        expr.AddTerm(Cj[l], 1);
                        expr.AddTerm(Cj[j], -1);
                        expr.AddTerm(Yjl[j, l], -maxp);

                        for (k = 0; k < DeliveryCount; k++)
                        {
                            expr.AddTerm(Xijk[i, j, k], -maxp);
                        }


                        for (k = 0; k < DeliveryCount; k++)
                        {
                            expr.AddTerm(Xijk[i, l, k], -maxp);
                        }
                        double tem = -3 * maxp + Pj[l];
                        conscomplete1.Add(model.AddGe(expr, tem));
                    }

                }
            }

            //7th constr
            for (j = 0; j < JobCount - 1; j++)
            {
                for (l = j + 1; l < JobCount; l++)
                {
                    for (i = 0; i < VehicleCount; i++)
                    {
                        // Cj − Cl ≥ Pj − maxp·(2 + Yjl − aj − al); on one vehicle Yjl = 0 gives Cj
                        // ≥ Cl + Pj, so each pair is ordered one way or the other.
                        expr = model.LinearNumExpr();
                        expr.AddTerm(Cj[j], 1);
                        expr.AddTerm(Cj[l], -1);
                        expr.AddTerm(Yjl[j, l], maxp);

                        for (k = 0; k < DeliveryCount; k++)
                        {
                            expr.AddTerm(Xijk[i, j, k], -maxp);
                        }


                        for (k = 0; k < DeliveryCount; k++)
                        {
                            expr.AddTerm(Xijk[i, l, k], -maxp);
                        }
                        double tem = -2 * maxp + Pj[j];
                        conscomplete2.Add(model.AddGe(expr, tem));
                    }

                }
            }


            //8th constraint
            for (j = 0; j < JobCount; j++)
            {
                // Cj ≥ rj + Pj, e.g. ready at 2 with processing 6 gives Cj ≥ 8.
                expr = model.LinearNumExpr();
                expr.AddTerm(Cj[j], 1);

                double rh = Pj[j] + rj[j];
                conscomplete3.Add(model.AddGe(expr, rh));
            }


            //9th constraint
            for (k = 0; k < DeliveryCount; k++)
            {
                for (j = 0; j < JobCount; j++)
                {
                    // In the delivery job j uses, Cj ≤ deltaK[k], e.g. Cj ≤ 30 for a delivery at
                    // 30; in the other six the limit is deltaK[k] + 999.
                    expr = model.LinearNumExpr();
                    expr.AddTerm(Cj[j], 1);
                    for (i = 0; i < VehicleCount; i++)
                    {
                        expr.AddTerm(Xijk[i, j, k], deltaS);
                    }
                    double rh = deltaK[k] + deltaS;
                    conscomplete4.Add(model.AddLe(expr, rh));
                }

            }

            //10th constraint
            for (k = 0; k < DeliveryCount; k++)
            {
                for (j = 0; j < JobCount; j++)
                {
                    // Ej ≥ deltaK[k] − Cj for the chosen delivery: Cj = 26 with a delivery at 30
                    // gives Ej ≥ 4.
                    expr = model.LinearNumExpr();
                    expr.AddTerm(Cj[j], 1);
                    expr.AddTerm(Ej[j], 1);

                    for (i = 0; i < VehicleCount; i++)
                    {
                        expr.AddTerm(Xijk[i, j, k], -deltaK[k]);
                    }
                    conscomplete5.Add(model.AddGe(expr, 0));
                }

            }

        }
        //creating the objective
        private void CreateObjective()
        {
            // Total cost is the sum of tj·Tj + ej·Ej; positive weights drive both variables to
            // their tightest lower bound.
            ILinearNumExpr expr = model.LinearNumExpr();
            for (int j = 0; j < JobCount; j++)
            {
                expr.AddTerm(Tj[j], tj[j]);
                expr.AddTerm(Ej[j], ej[j]);
            }

            model.AddObjective(ObjectiveSense.Minimize, expr);
        }



        /// <summary>
        /// Check the status before reading values, since the getters rely on a solution existing.
        /// </summary>
        public Cplex.Status SolveModel()
        {
            //run model
            model.Solve();
            Cplex.Status status = model.GetStatus();  // tipinin anlami modelin durumunu belirler

            return status;


        }
        //to get objective function value
        public double GetObjectiveValueofModel()
        {
            return model.GetObjValue();
        }
        //to close the model
        public void EndModel()
        {
            // Frees the solver; nothing in the model can be read after this.
            model.End();
        }

        /// <summary>
        /// The returned array matches the variable shape; solved binaries may come back within
        /// tolerance of 0 or 1.
        /// </summary>
        internal double[,,] GetXijVariables()
        {
            double[,,] X = new double[VehicleCount, JobCount, DeliveryCount];
            for (int i = 0; i < VehicleCount; i++)
            {
                for (int j = 0; j < JobCount; j++)
                {
                    for (int k = 0; k < DeliveryCount; k++)
                    {
                        X[i, j, k] = model.GetValue(Xijk[i, j, k]);

                    }
                }
            }

            return X;
        }

        /// <summary>
        /// Fills only the j &lt; l pairs used by the sequencing rows; other cells stay 0.
        /// </summary>
        internal double[,] GetYjlVariables()
        {
            double[,] Y = new double[JobCount, JobCount];
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    Y[j, l] = model.GetValue(Yjl[j, l]);

                }
            }

            return Y;
        }
    }

}
