/*
 * Contract with one read-only integer Index that implementers provide and callers read.
 */
namespace ObriNo.Infrastructure.Contracts
{
    public interface ISortedView
    {
        int Index { get; }
    }
}
