/*
 * Lets a value through only when the comparer finds it different from the last accepted one; force
 * and Reset both make the next call pass.
 */
namespace ZalroZa.Services;

internal sealed class DistinctStateGate<T>
{
    private readonly IEqualityComparer<T> _comparer;
    /// <summary>
    /// Kept apart from _current so that a stored default value still counts as set.
    /// </summary>
    private bool _hasCurrent;
    private T? _current;

    public DistinctStateGate()
        : this(EqualityComparer<T>.Default)
    {
    }

    public DistinctStateGate(IEqualityComparer<T> comparer)
    {
        _comparer = comparer;
    }

    public bool ShouldApply(T next, bool force = false)
    {
        if (!force && _hasCurrent && _comparer.Equals(_current!, next))
        {
            return false;
        }

        _current = next;
        _hasCurrent = true;
        return true;
    }

    public void Reset()
    {
        _current = default;
        _hasCurrent = false;
    }
}
