/*
 * Builds a CPLEX mixed-integer model that gives each of 10 jobs on one machine a slot among 7
 * deliveries, then solves it on request. The job sizes, ready times, penalty weights, processing
 * times, due dates and slot dates come from the Instances/Ins3 text files. The constructor does
 * all the building in a fixed order: it loads the data, creates the variables, adds the
 * constraints and the objective, and writes run3.lp. Callers then call SolveModel, read the
 * objective or variable values, and call EndModel last, because every getter queries the live
 * Cplex object. The objective minimises weighted earliness plus weighted tardiness.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System;
using System.Collections.Generic;
using System.IO;

namespace Model1
{
    class InstanceThreeScheduler
    {
        /// <summary>
        /// Model sizes, set only in InitializeParameters3; every variable array is sized from them,
        /// so they must be set before any array is created.
        /// </summary>
        public int MachineCount, JobCount, DeliveryCount;
        /// <summary>
        /// Per-job data indexed by job: earliness weight, tardiness weight, due date, processing
        /// time, size counted against vehicle capacity, and ready time.
        /// </summary>
        double[] ej, tj, dj, Pj, Vj, rj;
        /// <summary>
        /// Capacity of one delivery: the sizes Vj of the jobs shipped in a slot may total at most
        /// this.
        /// </summary>
        double V;
        /// <summary>
        /// Date of each delivery slot. It is the shipping time used for tardiness, the completion
        /// deadline, and the reference point for earliness.
        /// </summary>
        double[] deltaK;
        /// <summary>
        /// Big-M that switches off the completion deadline for slots a job is not in; 999 must
        /// exceed any Cj minus deltaK[k] for that to hold.
        /// </summary>
        double deltaS = 999;
        /// <summary>
        /// Big-M for the pairwise ordering rows; each unmet condition loosens a row by 999, so it
        /// must exceed any gap between completion times plus a processing time.
        /// </summary>
        double maxp = 999;
        /// <summary>
        /// Owns every variable and constraint below and stays live until EndModel.
        /// </summary>
        Cplex model;
        /// <summary>
        /// X[i,j,k] is 1 when job j runs on machine i and ships in delivery slot k.
        /// </summary>
        INumVar[,,] Xijk;
        /// <summary>
        /// For j &lt; l, Y[j,l] is 1 when j comes before l on a shared machine and 0 when l comes
        /// before j.
        /// </summary>
        INumVar[,] Yjl;
        /// <summary>
        /// Continuous, nonnegative tardiness, earliness and completion time per job.
        /// </summary>
        INumVar[] Tj;
        INumVar[] Ej;
        INumVar[] Cj;
        /// <summary>
        /// Constraint handles, one list per family, filled in the order CreateConstraints adds the
        /// rows.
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

        /// <summary>
        /// InitializeParameters3 must run first because it sets the counts that size the arrays,
        /// and the lists must exist before CreateConstraints adds to them.
        /// </summary>
        public InstanceThreeScheduler()
        {

            InitializeParameters3(); // Setting Parameters
            model = new Cplex();  // Creating Model
            // TiLim is in seconds, so a single Solve call runs for at most one hour.
            model.SetParam(Cplex.DoubleParam.TiLim, 3600);
            Xijk = new INumVar[MachineCount, JobCount, DeliveryCount]; //Defining Variables
            Yjl = new INumVar[JobCount, JobCount];
            Tj = new INumVar[JobCount];
            Ej = new INumVar[JobCount];
            Cj = new INumVar[JobCount];

            for (int i = 0; i < MachineCount; i++) //Creating Variables
                for (int j = 0; j < JobCount; j++)
                    for (int k = 0; k < DeliveryCount; k++)
                        Xijk[i, j, k] = model.NumVar(0, 1, NumVarType.Bool, "X_" + i + "_" + j + "_" + k);

            for (int j = 0; j < JobCount; j++)
                for (int l = 0; l < JobCount; l++)
                    Yjl[j, l] = model.NumVar(0, 1, NumVarType.Bool, "Y_" + j + "_" + l + "_");

            for (int j = 0; j < JobCount; j++)
            {
                // Lower bound 0 and no upper bound; the constraints supply the real limits.
                Cj[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, ("C_" + j));
                Ej[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, ("E_" + j));
                Tj[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, ("T_" + j));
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

            // Needs the variables created and the parameter arrays filled.
            CreateConstraints(); //Creating Constraints
            CreateObjective();  // Creating Objective Function

            // Writes the whole model in LP format to run3.lp in the working directory before any
            // solve.
            model.ExportModel("run3.lp");
        }

        /// <summary>
        /// Reads one number per line: the first JobCount lines of each job file and the first
        /// DeliveryCount lines of the slot-date file, ignoring any further lines. A short file
        /// makes ReadLine return null, so Double.Parse throws. Parsing uses the current culture's
        /// number format.
        /// </summary>
        private void InitializeParameters3()
        {
            // Fixed sizes of this instance; each data file needs at least this many lines.
            MachineCount = 1; JobCount = 10; DeliveryCount = 7; V = 5;

            Vj = new double[JobCount];

            TextReader readFile = new StreamReader("Instances/Ins3/jobsize.txt");
            string readLine = "";
            for (int j = 0; j < JobCount; j++)
            {
                readLine = readFile.ReadLine();
                Vj[j] = Double.Parse(readLine);
            }

            rj = new double[JobCount];
            // Each reader is closed before the variable is pointed at the next file.
            readFile.Close();
            readFile = new StreamReader("Instances/Ins3/readytime.txt");
            readLine = "";
            for (int j = 0; j < JobCount; j++)
            {
                readLine = readFile.ReadLine();
                rj[j] = Double.Parse(readLine);
            }

            ej = new double[JobCount];
            readFile.Close();
            readFile = new StreamReader("Instances/Ins3/earlypenalty.txt");
            readLine = "";
            for (int j = 0; j < JobCount; j++)
            {
                readLine = readFile.ReadLine();
                ej[j] = Double.Parse(readLine);
            }

            readFile.Close();
            readFile = new StreamReader("Instances/Ins3/tardypenalty.txt");
            tj = new double[JobCount];
            for (int j = 0; j < JobCount; j++)
            {
                readLine = readFile.ReadLine();
                tj[j] = Double.Parse(readLine);
            }

            Pj = new double[JobCount];
            readFile.Close();
            readFile = new StreamReader("Instances/Ins3/ProcessingTime.txt");

            for (int j = 0; j < JobCount; j++)
            {
                readLine = readFile.ReadLine();
                Pj[j] = Double.Parse(readLine);
            }
            readFile.Close();

            // This reader and the DelDates one are using declarations, so they are disposed when
            // the method returns rather than closed by hand.
            dj = new double[JobCount];
            using TextReader readFile1 = new StreamReader("Instances/Ins3/DueDate.txt");
            for (int j = 0; j < JobCount; j++)
            {
                readLine = readFile1.ReadLine();
                dj[j] = Double.Parse(readLine);
            }

            deltaK = new double[DeliveryCount];
            using TextReader readFile2 = new StreamReader("Instances/Ins3/DelDates.txt");
            for (int k = 0; k < DeliveryCount; k++)
            {
                readLine = readFile2.ReadLine();
                deltaK[k] = Double.Parse(readLine);
            }
        }
        /// <summary>
        /// Adds the rows family by family, recording each row in its list; all rows use only the
        /// variable arrays and the loaded data.
        /// </summary>
        private void CreateConstraints()
        {
            ILinearNumExpr Expr;


            //----------C1 // Each Order has to assign 

            for (int j = 0; j < JobCount; j++)
            {
                // The sum over machines and slots equals 1, so each job gets exactly one machine
                // and slot pair; later rows rely on this to read sums of X as values of the chosen
                // slot.
                Expr = model.LinearNumExpr();

                for (int i = 0; i < MachineCount; i++)
                    for (int k = 0; k < DeliveryCount; k++)
                        Expr.AddTerm(Xijk[i, j, k], 1);

                consAssignment.Add(model.AddEq(Expr, 1));

            }
            //---C2 //Tardiness >= 0 
            for (int j = 0; j < JobCount; j++)
            {
                Expr = model.LinearNumExpr();

                Expr.AddTerm(Tj[j], 1);

                consTardGtzero.Add(model.AddGe(Expr, 0));

            }

            //-------C7 //definition of Tardiness deliverydate-dj<=T
            for (int j = 0; j < JobCount; j++)
            {
                // Since only one X of job j is 1, the sum equals the chosen slot's date, so the
                // row gives Tj >= deltaK[k] - dj. For example, slot date 20 and due date 15 force
                // Tj >= 5, while an earlier slot leaves only Tj >= 0.
                Expr = model.LinearNumExpr();
                for (int i = 0; i < MachineCount; i++)
                    for (int k = 0; k < DeliveryCount; k++)
                        Expr.AddTerm(Xijk[i, j, k], deltaK[k]);

                Expr.AddTerm(Tj[j], -1);

                consTardDef.Add(model.AddLe(Expr, dj[j]));

            }


            //--C3 //Vehicle Capacity 
            for (int k = 0; k < DeliveryCount; k++)
            {
                // With V = 5, jobs of size 2 and 3 fit in one slot, but three jobs of size 2 do
                // not.
                Expr = model.LinearNumExpr();

                for (int j = 0; j < JobCount; j++)
                    for (int i = 0; i < MachineCount; i++)
                        Expr.AddTerm(Xijk[i, j, k], Vj[j]);

                consvehicle.Add(model.AddLe(Expr, V));

            }


            // With a_ij as job j's machine indicator, the row for j < l reads a_ij + (1 - a_il) +
            // Yjl <= 2. This forces Yjl to 0 when j is on machine i and l is not. With
            // MachineCount 1 both jobs are on machine 0, so the row reduces to Yjl <= 1.
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    for (int i = 0; i < MachineCount; i++)
                    {
                        Expr = model.LinearNumExpr();

                        for (int k = 0; k < DeliveryCount; k++)
                            Expr.AddTerm(Xijk[i, j, k], 1);

                        for (int k = 0; k < DeliveryCount; k++)
                        {
                            for (int h = 0; h < MachineCount; h++)
                                Expr.AddTerm(Xijk[h, l, k], 1);

                            // Removes machine i's own term for job l, so the added sums count job
                            // l only on other machines, which by C1 is 1 - a_il.
                            Expr.AddTerm(Xijk[i, l, k], -1);
                        }

                        Expr.AddTerm(Yjl[j, l], 1);

                        consprecedence.Add(model.AddLe(Expr, 2));
                    }
                }
            }

            //C1-completion
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    for (int h = 0; h < MachineCount; h++)
                    {
                        Expr = model.LinearNumExpr();

                        Expr.AddTerm(Cj[l], 1);

                        Expr.AddTerm(Cj[j], -1);

                        Expr.AddTerm(Yjl[j, l], -maxp);

                        for (int i = 0; i < DeliveryCount; i++)
                            Expr.AddTerm(Xijk[h, j, i], -maxp);

                        for (int i = 0; i < DeliveryCount; i++)
                            Expr.AddTerm(Xijk[h, l, i], -maxp);
                        // Rearranged, the row reads Cl >= Cj + Pl - maxp*(3 - Yjl - a_hj - a_hl).
                        // The slack vanishes only when Yjl is 1 and both jobs are on machine h, so
                        // l then finishes at least Pl after j. For example, Cj = 10 and Pl = 4
                        // give Cl >= 14.
                        double value = -3 * maxp + Pj[l];
                        conscomplete1.Add(model.AddGe(Expr, value));
                    }
                }
            }

            //C3-completion
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    for (int i = 0; i < MachineCount; i++)
                    {
                        Expr = model.LinearNumExpr();

                        Expr.AddTerm(Cj[j], 1);

                        Expr.AddTerm(Cj[l], -1);

                        Expr.AddTerm(Yjl[j, l], maxp);

                        for (int k = 0; k < DeliveryCount; k++)
                            Expr.AddTerm(Xijk[i, j, k], -maxp);

                        for (int k = 0; k < DeliveryCount; k++)
                            Expr.AddTerm(Xijk[i, l, k], -maxp);

                        // Mirror of the previous family: Cj >= Cl + Pj - maxp*(2 + Yjl - a_ij -
                        // a_il), which binds only when Yjl is 0 and both jobs share machine i.
                        // Together the two families order every pair on one machine one way or the
                        // other.
                        double value = -2 * maxp + Pj[j];
                        conscomplete2.Add(model.AddGe(Expr, value));
                    }
                }
            }


            //--C4 //Second Completion
            for (int j = 0; j < JobCount; j++)
            {
                Expr = model.LinearNumExpr();

                Expr.AddTerm(Cj[j], 1);

                // A job cannot complete before its ready time plus its processing time; for
                // example, ready at 3 with processing time 4 gives Cj >= 7.
                double value = (Pj[j] + rj[j]);
                conscomplete3.Add(model.AddGe(Expr, value));
            }


            //---C6  //Third Completion
            for (int k = 0; k < DeliveryCount; k++)
            {
                for (int j = 0; j < JobCount; j++)
                {
                    Expr = model.LinearNumExpr();

                    Expr.AddTerm(Cj[j], 1);

                    for (int i = 0; i < MachineCount; i++)
                        Expr.AddTerm(Xijk[i, j, k], deltaS);

                    // The row reads Cj <= deltaK[k] + deltaS*(1 - x), so a job must be finished by
                    // the date of its own slot, and other slots add 999. If Pj + rj exceeds every
                    // slot date, the model has no feasible solution.
                    double equation = deltaK[k] + deltaS;
                    conscomplete4.Add(model.AddLe(Expr, equation));

                }
            }


            //--C5  //Completion Time
            for (int k = 0; k < DeliveryCount; k++)
            {
                for (int i = 0; i < JobCount; i++)
                {
                    // Gives Ej >= deltaK[k] - Cj for the job's slot; for other slots the row
                    // becomes Ej >= -Cj, which always holds. For example, finished at 14 and
                    // shipped at 20 gives Ej >= 6.
                    Expr = model.LinearNumExpr();
                    Expr.AddTerm(Cj[i], 1);
                    Expr.AddTerm(Ej[i], 1);
                    for (int j = 0; j < MachineCount; j++)
                        Expr.AddTerm(Xijk[j, i, k], -deltaK[k]);

                    conscomplete5.Add(model.AddGe(Expr, 0));
                }
            }
        }


        /// <summary>
        /// With positive weights, minimising pushes Tj and Ej down to the bounds set by the
        /// tardiness and earliness rows, so at the optimum they equal the actual lateness and
        /// waiting time.
        /// </summary>
        private void CreateObjective()
        {
            ILinearNumExpr Expression = model.LinearNumExpr();

            for (int j = 0; j < JobCount; j++)
            {
                Expression.AddTerm(Tj[j], tj[j]);
                Expression.AddTerm(Ej[j], ej[j]);
            }
            model.AddObjective(ObjectiveSense.Minimize, Expression);

        }

        /// <summary>
        /// The value getters need a status that carries a solution, such as Optimal or Feasible.
        /// </summary>
        public Cplex.Status SolveModel()
        {
            model.Solve();

            Cplex.Status status = model.GetStatus();

            return status;
        }

        /// <summary>
        /// Needs a solution from SolveModel and must be called before EndModel.
        /// </summary>
        public double GetObjectiveValueofModel()
        {
            return model.GetObjValue();
        }

        /// <summary>
        /// Releases the model and all its variables; no other method of this object works
        /// afterwards.
        /// </summary>
        public void EndModel()
        {
            model.End();
        }

        /// <summary>
        /// Copies every solved X value into a new array of the same shape. Values are doubles
        /// within CPLEX's integrality tolerance, so compare them against a threshold rather than
        /// exactly to 1.
        /// </summary>
        internal double[,,] GetXijVariables()
        {

            double[,,] Var = new double[MachineCount, JobCount, DeliveryCount];
            for (int i = 0; i < MachineCount; i++)
            {
                for (int j = 0; j < JobCount; j++)
                {
                    for (int k = 0; k < DeliveryCount; k++)
                    {
                        Var[i, j, k] = model.GetValue(Xijk[i, j, k]);
                    }
                }
            }
            return Var;



        }

        /// <summary>
        /// Fills only the pairs j &lt; l, the ones the ordering rows use; all other entries stay 0.
        /// </summary>
        internal double[,] GetYjlVariables()
        {

            double[,] Var = new double[JobCount, JobCount];
            for (int j = 0; j < JobCount - 1; j++)
            {
                for (int l = j + 1; l < JobCount; l++)
                {
                    Var[j, l] = model.GetValue(Yjl[j, l]);
                }
            }
            return Var;



        }

    }
}
