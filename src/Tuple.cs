/// <summary>
/// Factory methods that build two-, three- and four-item Tuple objects by setting their Item fields
/// in an object initializer, so the element types are inferred from the arguments.
/// </summary>
public static class Tuple
{
    public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
    {
        return new Tuple<T1, T2>
        {
            Item1 = item1,
            Item2 = item2
        };
    }

    public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
    {
        return new Tuple<T1, T2, T3>
        {
            Item1 = item1,
            Item2 = item2,
            Item3 = item3
        };
    }

    public static Tuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4)
    {
        return new Tuple<T1, T2, T3, T4>
        {
            Item1 = item1,
            Item2 = item2,
            Item3 = item3,
            Item4 = item4
        };
    }
}
