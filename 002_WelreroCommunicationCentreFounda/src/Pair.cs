using System;

/// <summary>
/// Two values kept together; both can be replaced. It is declared outside any namespace so that
/// every part that holds an action and its item in one list can use it without an import.
/// </summary>
/// <typeparam name="TFirst">The type of the first value.</typeparam>
/// <typeparam name="TSecond">The type of the second value.</typeparam>
[Serializable]
public class Pair<TFirst, TSecond>
{
    public Pair(TFirst first, TSecond second)
    {
        First = first;
        Second = second;
    }

    public TFirst First { get; set; }

    public TSecond Second { get; set; }
}
