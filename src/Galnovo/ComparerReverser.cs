/*
 * Comparer that inverts another by swapping its arguments: for ints, Compare(1, 2) asks the
 * wrapped comparer for Compare(2, 1), so a sort becomes descending.
 */
using System.Collections.Generic;

namespace Galnovo
{
    public class ComparerReverser<T> : IComparer<T>
    {
        readonly IComparer<T> m_wrappedComparer;

        public ComparerReverser(IComparer<T> comparer)
        {
            m_wrappedComparer = comparer;
        }

        public int Compare(T operand1, T operand2)
        {
            return m_wrappedComparer.Compare(operand2, operand1);
        }
    }
}
