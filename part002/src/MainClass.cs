/*
 * Prints each element of the array that IndexGen(10) returns, one per line.
 */
using System;
using APLClasses;

public class MainClass
{
	
  public static void Main()
  {
    try
    {
      Primitives p = new Primitives(2);
      
      int[] n = p.IndexGen(10);
      for (int i = 0; i < n.Length; i++)
        Console.WriteLine(n[i]);
    }
    catch(Exception e)
    {
      // Any exception from construction, IndexGen or printing shows only its message, and Main
      // then returns normally.
      Console.WriteLine(e.Message);
    }
  }
}
