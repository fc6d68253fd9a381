/*
 * Reads one line of console input; ReadLine gives null at end of input.
 */
using System;

public class ConsoleIn {
    public static String GetStringInput() {
        return Console.ReadLine();
    }
}
