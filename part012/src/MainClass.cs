/*
 * Prints each element of the array that IndexGen(10) returns, one per line.
 */
using System;

public class MainClass {
  public static void Main() {
    APLClasses.Primitives prims = new APLClasses.Primitives(0);
    int[] seq = prims.IndexGen(10);
    for (int i = 0; i < seq.Length; i++) {
      Console.WriteLine(seq[i]);
    }
  }
}
