// Stand-in for IBM CPLEX's ILOG.Concert .NET API: only the members the programs call. The
// solving itself is handed to Google OR-Tools (SCIP) by ILOG.CPLEX.Cplex in Cplex.cs.
namespace ILOG.Concert
{
    public interface ICopyable
    {
    }

    public interface INumVar : ICopyable
    {
    }

    /// <summary>A row added by AddLe, AddGe or AddEq.</summary>
    public interface IRange : ICopyable
    {
    }

    public interface ILinearNumExpr : ICopyable
    {
        void AddTerm(INumVar var, double coef);
    }

    public enum NumVarType
    {
        Float,
        Int,
        Bool
    }

    public enum ObjectiveSense
    {
        Minimize
    }
}
