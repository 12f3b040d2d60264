/*
 * Builds a CPLEX mixed-integer model and solves it. The model gives each job exactly one vehicle
 * and one delivery, orders jobs that share a vehicle, and minimizes weighted earliness plus
 * weighted tardiness. The constructor works in a fixed order: InitializeParameters4 sets the
 * counts and reads the instance files, the variable arrays are sized from those counts,
 * CreateConstraints and CreateObjective add rows to the shared Cplex object, and the model is
 * exported. Callers then use SolveModel, read results through the getters, and call EndModel last.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System.Collections.Generic;

using System;

namespace Model1
{
    class BatchScheduleModel
    {
        //model parameters
        public Int32 VehicleCount, JobCount, DeliveryCount;

        /// <summary>
        /// Per-job inputs, each JobCount long and indexed by job: ej and tj weight earliness and
        /// tardiness in the objective, dj is the due date, Pj the processing time, Vj the size
        /// counted against V, and rj the ready time.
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
        /// deltaS and maxp are both 999 and serve as big-M constants, so a row that uses them binds
        /// only for the assignment it describes; the compared time spans must stay below 999 for
        /// the relaxed rows to leave other schedules free.
        /// </summary>
        double deltaS;
        double maxp;
        // Variables of the model

        Cplex model;


        /// <summary>
        /// Xijk[i, j, k] is 1 when job j goes on vehicle i in delivery k.
        /// </summary>
        INumVar[,,] Xijk;

        /// <summary>
        /// For jobs j &lt; l sharing a vehicle, Yjl = 1 makes l complete after j and 0 makes j
        /// complete after l.
        /// </summary>
        INumVar[,] Yjl;

        INumVar[] Tj;
        INumVar[] Ej;
        INumVar[] Cj;

        //constraints of the model
        private List<ICopyable> consAssignment;
        /// <summary>
        /// Each list keeps, in creation order, the constraint objects returned by one group in
        /// CreateConstraints.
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
        /// path is the folder holding the instance text files; the parameters must be read first
        /// because they set the counts used to size every array, and Solve is capped at 3600
        /// seconds.
        /// </summary>
        public BatchScheduleModel(string path)
        {
            InitializeParameters4(path);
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

            // Runs after the objective is added, so run4.lp, written relative to the working
            // directory, holds the complete model.
            model.ExportModel("run4.lp");
        }

        /// <summary>
        /// Fixes 2 vehicles, 10 jobs, 5 deliveries and capacity 5, then reads one number per line:
        /// JobCount lines from each job file and DeliveryCount lines from DelDates.txt. Extra lines
        /// are ignored; a short file makes ReadLine return null and double.Parse throw.
        /// </summary>
        private void InitializeParameters4(string path)
        {
            deltaS = 999;
            maxp = 999;

            VehicleCount = 2;
            JobCount = 10;
            DeliveryCount = 5;
            V = 5;



            this.Vj = new double[JobCount];
            using System.IO.TextReader textReaderVj = new System.IO.StreamReader(path + "/jobsize.txt");

            string strVj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strVj = textReaderVj.ReadLine();
                this.Vj[j] = double.Parse(strVj);

            }

            this.rj = new double[JobCount];
            using System.IO.TextReader textReaderrj = new System.IO.StreamReader(path + "/readytime.txt");


            string strrj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strrj = textReaderrj.ReadLine();
                this.rj[j] = double.Parse(strrj);
            }

            this.ej = new double[JobCount];
            // Declared without using and closed by hand, then reopened on tardypenalty.txt.
            System.IO.TextReader textReaderej = new System.IO.StreamReader(path + "/earlypenalty.txt");


            string strej = "";
            for (int j = 0; j < JobCount; j++)
            {

                strej = textReaderej.ReadLine();
                this.ej[j] = double.Parse(strej);
            }

            textReaderej.Close();
            textReaderej = new System.IO.StreamReader(path + "/tardypenalty.txt");

            this.tj = new double[JobCount];
            for (int j = 0; j < JobCount; j++)
            {

                strej = textReaderej.ReadLine();
                this.tj[j] = double.Parse(strej);
            }
            textReaderej.Close();


            this.Pj = new double[JobCount];
            using System.IO.TextReader textReaderPj = new System.IO.StreamReader(path + "/ProcessingTime.txt");

            string strPj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strPj = textReaderPj.ReadLine();
                this.Pj[j] = double.Parse(strPj);
            }


            this.dj = new double[JobCount];
            using System.IO.TextReader textReaderdJ = new System.IO.StreamReader(path + "/DueDate.txt");

            string strdj = "";
            for (int j = 0; j < JobCount; j++)
            {

                strdj = textReaderdJ.ReadLine();
                this.dj[j] = double.Parse(strdj);
            }

            this.deltaK = new double[DeliveryCount];
            using System.IO.TextReader textReaderdeltaK = new System.IO.StreamReader(path + "/DelDates.txt");

            string strdeltaK = "";
            for (int k = 0; k < DeliveryCount; k++)
            {

                strdeltaK = textReaderdeltaK.ReadLine();
                this.deltaK[k] = double.Parse(strdeltaK);
            }




        }

        /// <summary>
        /// Adds ten groups of rows to model, each saved in its own list; groups six, seven and nine
        /// use big-M terms.
        /// </summary>
        private void CreateConstraints()
        {
            ILinearNumExpr expr;
            int l, k, j, i, p;


            ////1st constr 
            for (j = 0; j < JobCount; j++)
            {

                // The sum over every vehicle and delivery equals 1, so each job ships exactly
                // once.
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

                // Reads Tj ≥ deltaK[chosen k] − dj: delivery at 12 with due date 10 gives Tj ≥ 2;
                // an earlier delivery gives a negative bound, so Tj rests at 0.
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

                // The sum runs over every vehicle, so V bounds the total size shipped in delivery
                // k: with V = 5, sizes 2 and 3 fit, three jobs of size 2 do not.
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
                        // Constraint one makes the double sum over X[p, l, k] equal 1, so this
                        // reduces to (j on i) − (l on i) + Yjl ≤ 1: j on i with l elsewhere forces
                        // Yjl = 0, other cases leave it free.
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
                        // Reads Cl − Cj ≥ Pl − maxp·(3 − Yjl − aj − al), where aj and al are 1
                        // when the job rides vehicle i. Only with both on i and Yjl = 1 does it
                        // bind: Cj = 10, Pl = 4 gives Cl ≥ 14.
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
                        // Reads Cj − Cl ≥ Pj − maxp·(2 + Yjl − aj − al): with both on vehicle i
                        // and Yjl = 0 it gives Cj ≥ Cl + Pj, so with the previous group the two
                        // jobs cannot overlap.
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
                // Earliest completion is ready time plus processing: rj = 3, Pj = 4 gives Cj ≥ 7.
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
                    // In the chosen delivery this gives Cj ≤ deltaK[k], e.g. Cj ≤ 20 for a
                    // delivery at 20; elsewhere the bound is loosened by 999.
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
                    // For the chosen delivery Ej ≥ deltaK[k] − Cj: Cj = 15 with a delivery at 20
                    // gives Ej ≥ 5; for other deliveries the row is Cj + Ej ≥ 0.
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
            // With positive weights, minimizing pushes each Tj and Ej down to its largest lower
            // bound.
            ILinearNumExpr expr = model.LinearNumExpr();
            for (int j = 0; j < JobCount; j++)
            {
                expr.AddTerm(Tj[j], tj[j]);
                expr.AddTerm(Ej[j], ej[j]);
            }

            model.AddObjective(ObjectiveSense.Minimize, expr);
        }



        /// <summary>
        /// The getters need a solution, so check the returned status before reading values.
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
            // After End the model and its variables cannot be queried, so this comes after all
            // reads.
            model.End();
        }

        /// <summary>
        /// Copies each solved X into an array of the same shape; a chosen assignment may read as a
        /// value within tolerance of 1.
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
        /// Only pairs with j &lt; l appear in the rows, so only those are read; other entries stay
        /// 0.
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
