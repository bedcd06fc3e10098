namespace MapMagicExternalGenerators
{
    /// <summary>
    /// An item of a <see cref="PriorityQueue{T}"/>: it knows its heap slot and how it orders.
    /// </summary>
    public interface IItem<T>
    {
        int Index { get; set; }

        int CompareTo(T other);
    }
}
