// Stand-in for IBM CPLEX's ILOG.CPLEX .NET API: only the members the programs call. Models are
// built and solved with Google OR-Tools' linear solver on its SCIP backend. SetPriority is
// accepted and ignored: OR-Tools gives SCIP no per-variable branching priority.
using System;
using System.Collections.Generic;
using System.IO;
using Google.OrTools.LinearSolver;
using ILOG.Concert;

namespace ILOG.CPLEX
{
    public class Cplex
    {
        public enum Status
        {
            Unknown,
            Feasible,
            Optimal,
            Infeasible,
            Unbounded,
            Error
        }

        public class DoubleParam
        {
            /// <summary>Time limit in seconds.</summary>
            public static readonly DoubleParam TiLim = new DoubleParam();
            internal static readonly DoubleParam EpGap = new DoubleParam();

            private DoubleParam()
            {
            }
        }

        public static class Param
        {
            public static readonly DoubleParam TimeLimit = DoubleParam.TiLim;

            public static class MIP
            {
                public static class Tolerances
                {
                    /// <summary>Relative gap between best integer and best bound.</summary>
                    public static readonly DoubleParam MIPGap = DoubleParam.EpGap;
                }
            }
        }

        private class ConcertVar : INumVar
        {
            internal Variable Variable;
        }

        private class Range : IRange
        {
            internal Constraint Row;
        }

        private class LinearExpr : ILinearNumExpr
        {
            internal readonly List<KeyValuePair<Variable, double>> Terms = new List<KeyValuePair<Variable, double>>();

            public void AddTerm(INumVar var, double coef)
            {
                if (var == null)
                {
                    throw new ArgumentNullException(nameof(var));
                }
                Terms.Add(new KeyValuePair<Variable, double>(((ConcertVar)var).Variable, coef));
            }
        }

        private readonly Solver solver;
        private double? timeLimit;
        private double? mipGap;
        private Solver.ResultStatus? result;

        public Cplex()
        {
            solver = Solver.CreateSolver("SCIP");
            solver.EnableOutput();
        }

        public INumVar NumVar(double lb, double ub, NumVarType type, string name)
        {
            Variable var = type == NumVarType.Float ? solver.MakeNumVar(lb, ub, name) : solver.MakeIntVar(lb, ub, name);
            return new ConcertVar { Variable = var };
        }

        public ILinearNumExpr LinearNumExpr()
        {
            return new LinearExpr();
        }

        public IRange AddLe(ILinearNumExpr expr, double rhs, string name = "")
        {
            return AddRow(double.NegativeInfinity, expr, rhs, name);
        }

        public IRange AddGe(ILinearNumExpr expr, double rhs)
        {
            return AddRow(rhs, expr, double.PositiveInfinity, "");
        }

        public IRange AddEq(ILinearNumExpr expr, double rhs, string name = "")
        {
            return AddRow(rhs, expr, rhs, name);
        }

        private IRange AddRow(double lb, ILinearNumExpr expr, double ub, string name)
        {
            Constraint row = solver.MakeConstraint(lb, ub, name);
            foreach (var term in ((LinearExpr)expr).Terms)
            {
                row.SetCoefficient(term.Key, row.GetCoefficient(term.Key) + term.Value);
            }
            return new Range { Row = row };
        }

        public void AddObjective(ObjectiveSense sense, ILinearNumExpr expr)
        {
            Objective objective = solver.Objective();
            foreach (var term in ((LinearExpr)expr).Terms)
            {
                objective.SetCoefficient(term.Key, objective.GetCoefficient(term.Key) + term.Value);
            }
            objective.SetMinimization();
        }

        public void SetParam(DoubleParam param, double value)
        {
            if (param == DoubleParam.TiLim)
            {
                timeLimit = value;
            }
            else
            {
                mipGap = value;
            }
        }

        public void SetPriority(INumVar var, int priority)
        {
        }

        public void ExportModel(string file)
        {
            // Always writes LP text, whatever the file name's extension. CPLEX instead chooses the
            // export format from the extension, such as .lp, .mps or .sav.
            File.WriteAllText(file, solver.ExportModelAsLpFormat(false));
        }

        public void SetOut(TextWriter writer)
        {
            if (writer == null)
            {
                solver.SuppressOutput();
            }
            else
            {
                // Any non-null writer only switches on OR-Tools' own console output, and nothing
                // is ever written to the writer itself. CPLEX sends its log to the writer it is
                // given.
                solver.EnableOutput();
            }
        }

        public void SetWarning(TextWriter writer)
        {
            // Warnings and the solver log share one switch here, so SetWarning(null) also silences
            // the log. In CPLEX, SetWarning sets only the warning stream.
            SetOut(writer);
        }

        /// <summary>Returns whether a solution was found.</summary>
        public bool Solve()
        {
            if (timeLimit.HasValue)
            {
                solver.SetTimeLimit((long)(timeLimit.Value * 1000));
            }
            MPSolverParameters parameters = new MPSolverParameters();
            if (mipGap.HasValue)
            {
                parameters.SetDoubleParam(MPSolverParameters.DoubleParam.RELATIVE_MIP_GAP, mipGap.Value);
            }
            result = solver.Solve(parameters);
            return HasSolution();
        }

        private bool HasSolution()
        {
            return result == Solver.ResultStatus.OPTIMAL || result == Solver.ResultStatus.FEASIBLE;
        }

        public Status GetStatus()
        {
            switch (result)
            {
                case Solver.ResultStatus.OPTIMAL: return Status.Optimal;
                case Solver.ResultStatus.FEASIBLE: return Status.Feasible;
                case Solver.ResultStatus.INFEASIBLE: return Status.Infeasible;
                case Solver.ResultStatus.UNBOUNDED: return Status.Unbounded;
                case Solver.ResultStatus.NOT_SOLVED: return Status.Unknown;
                default: return Status.Error;
            }
        }

        private void RequireSolution()
        {
            if (!HasSolution())
            {
                throw new InvalidOperationException("CPLEX Error: no solution exists.");
            }
        }

        public double GetObjValue()
        {
            RequireSolution();
            return solver.Objective().Value();
        }

        public double GetBestObjValue()
        {
            return solver.Objective().BestBound();
        }

        public double GetMIPRelativeGap()
        {
            double best = GetObjValue();
            return Math.Abs(best - GetBestObjValue()) / (1e-10 + Math.Abs(best));
        }

        public double GetValue(INumVar var)
        {
            RequireSolution();
            return ((ConcertVar)var).Variable.SolutionValue();
        }

        public void End()
        {
            solver.Dispose();
        }
    }
}
