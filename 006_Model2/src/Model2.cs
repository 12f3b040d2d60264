/*
 * Builds and solves a mixed-integer scheduling model with CPLEX from a folder of text files. The
 * constructor reads the instance first, because I, J and K size every array. It then creates
 * binary assignment variables Xijk, binary sequencing variables Ylji and continuous completion,
 * earliness and tardiness variables. Next it adds the core constraints, the optional valid
 * inequalities, optional branching priorities and a weighted earliness-plus-tardiness objective,
 * and writes the model to Model2.lp. Job indices 0 and J-1 are dummy start and end nodes, and real
 * jobs occupy 1..J-2. After SolveModel, the getters read solution values and solver bounds, and
 * EndModel releases the CPLEX object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ILOG.CPLEX;
using ILOG.Concert;

namespace Model2
{
    class Model2
    {
        public int I;//orders
        public int J; //jobs + 2 (dummy. FIRST and LAST)
        public int K; //delivery dates
        double[] ej;//per unit earliness penalty
        double[] tj;//per unit tardyness penalty
        double[] dj;//due date
        double[] Pj;//job size
        double[] Vj;//job volume
        double V; //van volume
        double[] rj;//job release date
        double[] deltaK; //delivery date
        double deltaS; //set-up time
        double maxp; //maximum processing time
        Cplex model;
        /// <summary>
        /// Xijk[i,j,k] is 1 when job j is assigned to index i and delivery date k; the assignment
        /// constraints make exactly one entry per real job equal 1.
        /// </summary>
        INumVar[,,] Xijk;
        /// <summary>
        /// Ylji[l,j,i] is 1 when job l directly precedes job j under index i, with the predecessor
        /// as the first subscript; entries with l == j are created as well.
        /// </summary>
        INumVar[,,] Ylji;
        INumVar[] Tj;
        INumVar[] Ej;
        INumVar[] Cj;
        /// <summary>
        /// Each list keeps the constraint handles returned by the Add calls, grouped by constraint
        /// family.
        /// </summary>
        List<ICopyable> consAssignment;
        List<ICopyable> consTardGtzero;
        List<ICopyable> consTardDef;
        List<ICopyable> consvehicle;
        List<ICopyable> conscomplete1;
        List<ICopyable> conscomplete2;
        List<ICopyable> conscomplete3;
        List<ICopyable> conscomplete4;
        List<ICopyable> consflow;
        List<ICopyable> consconnection;
        List<ICopyable> consblock;
        List<ICopyable> consczero;
        List<ICopyable> cons5;


        
        /// <summary>
        /// v1, v2 and v3 switch the three families of valid inequalities on; v4 gives branching
        /// priority to X, and v5 gives it to Y only when v4 is false. The time limit is 3600
        /// seconds, and a relative MIP gap of zero means the solve ends only at proven optimality
        /// or at that limit.
        /// </summary>
        public Model2(string path,bool v1,bool v2, bool v3, bool v4, bool v5)
        {
            InitializeParameters(path);
            model = new Cplex();
            model.SetParam(Cplex.Param.TimeLimit, 3600);
            model.SetParam(Cplex.Param.MIP.Tolerances.MIPGap, 0.00);
            Xijk = new INumVar[I, J, K];
            Ylji = new INumVar[J, J, I];
            Tj = new INumVar[J];
            Ej = new INumVar[J];
            Cj = new INumVar[J];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < J; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        Xijk[i,j,k] = model.NumVar(0, 1, NumVarType.Bool, "X_" + i + "_" + j + "_" + k );
                    }
                }
            }
           
             for (int j = 0; j < J; j++)
             {
                 for (int l = 0; l < J; l++)
                 {
                     for (int i = 0; i < I; i++)
                     {
                         Ylji[l,j,i] = model.NumVar(0, 1, NumVarType.Bool, "Y_" + l + "_" + j + "_" + i + "_");
                     }
                 }
             }

             for (int j = 0; j < J; j++)
             {
                 
                 Cj[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float , "C_" + j);
                 Ej[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, "E_" + j);
                 Tj[j] = model.NumVar(0, Double.PositiveInfinity, NumVarType.Float, "T_" + j);
             }

             consAssignment = new List<ICopyable>();
             consTardGtzero = new List<ICopyable>();
             consTardDef = new List<ICopyable>();
             consvehicle = new List<ICopyable>();
             conscomplete1 = new List<ICopyable>();
             conscomplete2 = new List<ICopyable>();
             conscomplete3 = new List<ICopyable>();
             conscomplete4 = new List<ICopyable>();
             consflow = new List<ICopyable>();
             consconnection = new List<ICopyable>();
             consblock = new List<ICopyable>();
             consczero = new List<ICopyable>();
             cons5 = new List<ICopyable>();
             // The valid lists must exist before CreateValid1 to CreateValid3 run, because those
             // methods add into them.
             valid1 = new List<ICopyable>();
             valid2 = new List<ICopyable>();
             valid3 = new List<ICopyable>();

             CreateConstraints();
             CreateValid1(v1);
             CreateValid2(v2);
             CreateValid3(v3);
             SetVariablesPriorities(v4, v5);
             CreateObjective();
             // Writes the LP file into the working directory, overwriting it each time a model is
             // built.
             model.ExportModel("Model2.lp");
        }


        /// <summary>
        /// Reads param.txt as six lines: set-up time, maximum processing time, I, real job count, K
        /// and van volume. Each per-job file holds one value per line for real jobs 1..J-2, so
        /// indices 0 and J-1 stay 0 in every per-job array, and DelDates.txt holds K lines. If a
        /// file is short, ReadLine returns null and Double.Parse throws.
        /// </summary>
        private void InitializeParameters(string path)
        {
            StreamReader reader = new StreamReader(path + "/param.txt");
            string line="";
            line = reader.ReadLine();
            deltaS = Double.Parse(line);


            line = reader.ReadLine();
            maxp = Double.Parse(line);           
            

            line = reader.ReadLine();
            I = Int32.Parse(line);
            line = reader.ReadLine();
            // Two slots are added for the dummy first and last jobs; for example, 10 in the file
            // gives J = 12 with real jobs 1..10.
            J = Int32.Parse(line)+2;
            line = reader.ReadLine();
            K = Int32.Parse(line);
            line = reader.ReadLine();
            V = Double.Parse(line);
                        
            Vj = new double[J];
            reader.Close();
            reader = new StreamReader(path + "/jobsize.txt");
            line = "";            
            for ( int j = 1; j < J-1; j++)
            {
                line = reader.ReadLine();
                Vj[j] = Double.Parse(line);
            }
            rj = new double[J];
            reader.Close();
            reader = new StreamReader(path + "/readytime.txt");
            line = "";
            for (int j = 1; j < J-1; j++)
            {
                line = reader.ReadLine();
                rj[j] = Double.Parse(line);
            }
            ej = new double[J];
            reader.Close();
            reader = new StreamReader(path + "/earlypenalty.txt");
            line = "";
            for (int j = 1; j < J-1; j++)
            {
                line = reader.ReadLine();
                ej[j] = Double.Parse(line);
            }
            reader.Close();
            reader = new StreamReader(path + "/tardypenalty.txt");
            tj = new double[J];
            for (int j = 1; j < J-1; j++)
            {
                line = reader.ReadLine();
                tj[j] = Double.Parse(line);
            }

            Pj = new double[J];
            reader.Close();
            reader = new StreamReader(path + "/ProcessingTime.txt");
           
            for (int j = 1; j < J-1; j++)
            {
                line = reader.ReadLine();
                Pj[j] = Double.Parse(line);
            }
            reader.Close();

            // reader2 and reader3 are using declarations, so both are disposed when this method
            // returns.
            dj = new double[J];
            using StreamReader reader2 = new StreamReader(path + "/DueDate.txt");
            
            for (int j = 1; j < J - 1; j++)
            {
                line = reader2.ReadLine();
                dj[j] = Double.Parse(line);
            }

            deltaK = new double[K];
            using StreamReader reader3 = new StreamReader(path + "/DelDates.txt");            
            for (int k = 0; k < K; k++)
            {
                line = reader3.ReadLine();
                deltaK[k] = Double.Parse(line);
            }
           
        }

        /// <summary>
        /// Priority 2 makes CPLEX branch on these variables ahead of those without a priority. The
        /// Y loop skips l == j and the direct arc from dummy 0 to dummy J-1, the same index set
        /// GetYjlVariables reads.
        /// </summary>
        private void SetVariablesPriorities(bool val4, bool val5)
        {
            if (val4)
            {
                for (int i = 0; i < I; i++)
                {
                    for (int j = 1; j < J - 1; j++)
                    {
                        for (int k = 0; k < K; k++)
                        {
                            model.SetPriority(Xijk[i, j, k], 2);
                        }
                    }
                }
            }
            else
                if (val5)
                {
                    for (int i = 0; i < I; i++)
                    {
                        for (int j = 1; j < J; j++)
                        {
                            for (int l = 0; l < J-1; l++)    
                            {
                                if (j!=l && !(l==0 && j==J-1))
                                    model.SetPriority(Ylji[l, j, i], 2);
                            }
                        }
                    }
                }
        }
        
       
        /// <summary>
        /// Sums over real jobs use j in 1..J-2. Predecessors l range over 0..J-2 so that dummy 0
        /// can start a sequence, and successors over 1..J-1 so that dummy J-1 can end one.
        /// </summary>
        private void CreateConstraints()
        {
            ILinearNumExpr lhs;

            // Each real job is placed on exactly one (i, k) pair.
            for (int j = 1; j < J-1; j++)
            {
                lhs = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        lhs.AddTerm(Xijk[i, j, k], 1);
                    }
                }

                consAssignment.Add(model.AddEq(lhs, 1.0));
            }

            for (int j = 1; j < J-1; j++)
            {
                lhs = model.LinearNumExpr();
                lhs.AddTerm(Tj[j], 1.0);
                consTardGtzero.Add(model.AddGe(lhs, 0.0));            
            }
            // Because exactly one X is 1 for the job, this reads T_j >= deltaK[k] - d_j. For
            // example, delivery at 20 with due date 15 gives T_j >= 5; with a positive penalty,
            // the objective holds T_j at max(0, 5).
            for (int j = 1; j < J - 1; j++)
            {
                lhs = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        lhs.AddTerm(Xijk[i, j, k], deltaK[k]);
                    }
                }
                lhs.AddTerm(Tj[j], -1.0);

                consTardDef.Add(model.AddLe(lhs, dj[j]));
            }
            // The total volume of jobs shipped on each delivery date must fit in one van of volume
            // V.
            for (int k = 0; k < K; k++)
            {
                lhs = model.LinearNumExpr();
                for (int j = 1; j < J-1; j++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        lhs.AddTerm(Xijk[i, j, k], Vj[j]);
                    }
                }
                consvehicle.Add(model.AddLe(lhs, V));
            }
            
            
            // Each real job gets exactly one predecessor, counted across all i.
            for (int j = 1; j < J-1; j++)
            {
                lhs = model.LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    for (int l = 0; l < J-1; l++)
                    {
                        if (l != j)
                        {
                            lhs.AddTerm(Ylji[l, j, i], 1);
                        }
                    }
                }
                conscomplete1.Add(model.AddEq(lhs, 1,"complete1_"+j));
            }

            // Under each i, at most one job follows the dummy start.
            for (int i = 0; i < I; i++)
            {
                lhs = model.LinearNumExpr();
                for (int j = 1; j < J-1; j++)
                {                    
                    lhs.AddTerm(Ylji[0, j, i], 1);
                }
                conscomplete2.Add(model.AddLe(lhs, 1.00));
            }

            // Flow balance per i and job: arcs into j from 0..J-2 equal arcs out of j to 1..J-1,
            // so a job with a predecessor also has a successor on the same i.
            for (int i = 0; i < I; i++)
            {
                for (int j = 1; j < J-1; j++)
                {
                    lhs = model.LinearNumExpr();
                    for (int l = 0; l < J-1; l++)
                    {
                        if (l != j)
                        {
                            lhs.AddTerm(Ylji[l, j, i], 1);
                        }
                    }

                    for (int l = 1; l < J; l++)
                    {
                        if (l != j)
                        {
                            lhs.AddTerm(Ylji[j, l, i], -1);
                        }
                    }

                    consflow.Add(model.AddEq(lhs, 0,"consflow_"+j));
                }
            }
           
            // When some Y[l,j,i] is 1, this gives C_j >= C_l + P_j; when all are 0, the bound
            // drops by M. For example, maxp = 10, deltaS = 2 and P_j = 4 give M = 12, so with the
            // arc C_j - C_l >= 4, and without it C_j - C_l >= -8.
            for (int j = 1; j < J-1; j++)
            {
                for (int l = 0; l < J-1; l++)
                {
                    lhs = model.LinearNumExpr();
                    lhs.AddTerm(Cj[j], 1.00);
                    lhs.AddTerm(Cj[l], -1);
                    double M = maxp + deltaS;
                    for (int i = 0; i < I; i++)
                    {
                        lhs.AddTerm(Ylji[l, j, i], -M);
                    }
                    conscomplete3.Add(model.AddGe(lhs, Pj[j]-M));
                }
            }

         
           
            // If job j goes to date k, the left side gains deltaS and the bound becomes C_j <=
            // deltaK[k]; for every other date it is deltaK[k] + deltaS. For example, deltaK = 30
            // and deltaS = 5 give C_j <= 30 when assigned and C_j <= 35 otherwise.
            for (int k = 0; k < K; k++)  
            {
                for (int j = 1; j < J-1; j++)
                {
                    lhs = model.LinearNumExpr();
                    lhs.AddTerm(Cj[j], 1);
                    for (int i = 0; i < I; i++)
                    {
                        lhs.AddTerm(Xijk[i, j, k], deltaS);
                    }
                    double rhs = deltaK[k] + deltaS;
                    conscomplete4.Add(model.AddLe(lhs, rhs));
                }
            }
            // Block Constraints
            for (int k = 0; k < K; k++)
            {
                // For the job's assigned date this reads E_j >= deltaK[k] - C_j, for example C_j =
                // 22 and deltaK = 30 give E_j >= 8. For other dates it reads E_j >= -C_j, which
                // the variable bounds already satisfy.
                for (int j = 1; j < J - 1; j++)
                {
                    lhs = model.LinearNumExpr();
                    lhs.AddTerm(Cj[j], 1);
                    lhs.AddTerm(Ej[j], 1);
                    for (int i = 0; i < I; i++)
                    {
                        lhs.AddTerm(Xijk[i, j, k],-deltaK[k]);
                    }
                    consblock.Add(model.AddGe(lhs, 0));
                }
            }
            //connection constraints
            for (int i = 0; i < I; i++)
            {
                // Ties sequencing to assignment: job j has a predecessor under i exactly when it
                // is assigned to i, with the sum over l in 0..J-2 including l == j.
                for (int j = 1; j < J-1; j++)
                {
                    lhs = model.LinearNumExpr();
                    for (int l = 0; l < J-1; l++)
                    {
                        lhs.AddTerm(Ylji[l,j,i],1);
                    }
                    for (int k = 0; k < K; k++)
                    {
                        lhs.AddTerm(Xijk[i, j, k], -1);
                    }
                    consconnection.Add(model.AddEq(lhs, 0));
                }
            }
            
            //c00 = 0
            lhs = model.LinearNumExpr();
            lhs.AddTerm(Cj[0], 1);
            consczero.Add(model.AddEq(lhs, 0));

            // Release time plus processing time bounds each completion time from below; the
            // dummies have P and r equal to 0, so for them this is C >= 0.
            for (int j = 0; j < J; j++)
            {
                lhs = model.LinearNumExpr();
                lhs.AddTerm(Cj[j], 1);
                double rhs = Pj[j] +rj[j];
                cons5.Add(model.AddGe(lhs, rhs));
            }
        }
        List<ICopyable> valid1;
        List<ICopyable> valid2;
        List<ICopyable> valid3;

        /// <summary>
        /// If real job j is shipped on date k under any i, its release plus processing time must
        /// not exceed deltaK[k]; for example, r = 5 and P = 7 rule out dates earlier than 12.
        /// </summary>
        private void CreateValid1(bool val1)
        {
            if (val1)
            {
                ILinearNumExpr lhs;
                for (int k = 0; k < K; k++)
                {
                    for (int j = 1; j < J-1; j++)
                    {
                        lhs = model.LinearNumExpr();
                        for (int i = 0; i < I; i++)
                        {
                            lhs.AddTerm(Xijk[i, j, k], Pj[j] + rj[j]);
                        }
                        valid1.Add(model.AddLe(lhs, deltaK[k]));
                    }
                }
            }
        }
        /// <summary>
        /// For each i and date k, the processing times of jobs on i shipped on strictly earlier
        /// dates must fit within deltaK[k]. For k = 0 the inner loop is empty and the constraint
        /// reads 0 &lt;= deltaK[0].
        /// </summary>
        private void CreateValid2(bool val2)
        {
            if (val2)
            {
                ILinearNumExpr lhs;
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        lhs = model.LinearNumExpr();
                        for (int j = 1; j < J-1; j++)
                        {

                            for (int kprim =0; kprim<k; kprim++)
                            {
                                lhs.AddTerm(Xijk[i, j, kprim], Pj[j]);
                            }
                        }
                        valid2.Add(model.AddLe(lhs, deltaK[k]));
                    }
                }
            }
        }
        /// <summary>
        /// When job j is on (i, k), its release plus processing time, plus the processing times of
        /// other jobs on the same (i, k) released no earlier than j, must fit by deltaK[k]. Jobs
        /// with equal release times each count the other. For example, r_j = 3, P_j = 4 and one
        /// later job with P = 6 give 13 &lt;= deltaK[k].
        /// </summary>
        private void CreateValid3(bool val3)
        {
            if (val3)
            {
                ILinearNumExpr lhs;
                for (int k = 0; k < K; k++)
                {
                    for (int i = 0; i < I; i++)
                    {
                        for (int j = 1; j < J-1; j++)
                        {

                            lhs = model.LinearNumExpr();
                            lhs.AddTerm(Xijk[i, j, k], Pj[j] + rj[j]);
                            for (int jprim = 1; jprim < J - 1; jprim++)
                            {
                                if (rj[jprim] >= rj[j] && j!=jprim)
                                {
                                    lhs.AddTerm(Xijk[i, jprim, k], Pj[jprim]);
                                }
                            }

                            valid3.Add(model.AddLe(lhs, deltaK[k]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Minimizes, over real jobs only, tardiness times its per-unit penalty plus earliness
        /// times its per-unit penalty.
        /// </summary>
        private void CreateObjective()
        {
            ILinearNumExpr obj = model.LinearNumExpr();
            for (int j = 1; j < J - 1; j++)
            {
                obj.AddTerm(Tj[j], tj[j]);
                obj.AddTerm(Ej[j], ej[j]);
            }           
           
            model.AddObjective(ObjectiveSense.Minimize, obj);
        }

        /// <summary>
        /// Returns the status after the time-limited solve; callers check for Optimal or Feasible
        /// before reading values, because the getters need an incumbent.
        /// </summary>
        public Cplex.Status SolveModel()
        {

            
                model.Solve();
                Cplex.Status solution = model.GetStatus();
               
                return solution;
            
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
        /// Copies solution values of X for real jobs only, so entries for dummy indices stay 0 in
        /// the result.
        /// </summary>
        internal double[,,] GetXijVariables()
        {
            double[,,] xijk = new double[I, J, K];
            for (int i = 0; i < I; i++)
            {
                for (int j = 1; j < J - 1; j++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        xijk[i, j, k] = model.GetValue(Xijk[i, j, k]);
                    }
                }
            }
            return xijk;
        }

        /// <summary>
        /// Reads successors 1..J-1 and predecessors 0..J-2, skipping l == j and the direct arc from
        /// 0 to J-1; those entries stay 0 in the result.
        /// </summary>
        internal double[,,] GetYjlVariables()
        {
            double[,,] ylji = new double[J, J, I];
            for (int i = 0; i < I; i++)
            {
                for (int j = 1; j < J; j++)
                {
                    for (int l = 0; l < J - 1; l++)
                    {
                        if (j != l && !(l == 0 && j == J - 1))
                        ylji[l, j, i] = model.GetValue(Ylji[l, j, i]);                        
                    }
                }
            }
            return ylji;
        }

        /// <summary>
        /// Slots 0 and J-1 stay 0 because only real jobs are read.
        /// </summary>
        internal double[] GetCompletionTimes()
        { 
            double[] comp = new double[J];
            for (int j = 1; j < J - 1; j++)
            {
                    comp[j] = model.GetValue(Cj[j]);                    
              
            }
            return comp;
        }

        /// <summary>
        /// The best bound proven by CPLEX, which is a lower bound on the objective for this
        /// minimization.
        /// </summary>
        public double GetBestObj()
        {
            
            return model.GetBestObjValue();
        }

        /// <summary>
        /// The relative gap between the incumbent objective and the best bound; callers multiply it
        /// by 100 for a percentage.
        /// </summary>
        public double GetGap()
        {
            return model.GetMIPRelativeGap();
        }
    }
}
