/*
 * Extends List<T> with a Size method that returns its Count.
 */
using System;
using System.Collections.Generic;

public class ArrayList<T> : List<T> {
    public int Size() {
        return Count;
    }
}
