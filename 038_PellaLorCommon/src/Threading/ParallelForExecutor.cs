namespace PellaLor.Common.Threading
{
  /// <summary>
  /// The delegate which will be called by the ParallelForExecutor
  /// </summary>
  /// <param name="start">The starting position of the slicing range</param>
  /// <param name="end">One position exceeding the slicing range, it means that [start, end) is the valid range</param>
  public delegate void ParallelForExecutorThreadDelegate(int start, int end);
}
