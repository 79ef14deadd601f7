using System.Collections.Generic;

/// <summary>
/// Names of the open menus and dialogs; only the one on top takes input, and the game takes it
/// only when none is open.
/// </summary>
public static class InputStack
{
    private static Stack<string> stack = new Stack<string>();

    public static void Push(string name)
    {
        stack.Push(name);
    }

    public static void Pop()
    {
        stack.Pop();
    }

    public static bool Check(string name)
    {
        return stack.Count > 0 && stack.Peek() == name;
    }

    public static bool Check()
    {
        return stack.Count == 0;
    }
}
