/// <summary>
/// Passes an integer and a string to TelsalinBridgeExample.ConvertToArray, then prints the returned
/// array's first two elements to the console.
/// </summary>
public class MainClass
    {
        public static void Main(string[] Args)
        {
            object[] Result;
            TelsalinBridgeExample central = new TelsalinBridgeExample();

            Result = central.ConvertToArray(10,"Hello world");
            System.Console.WriteLine(Result[0]);
            System.Console.WriteLine(Result[1]);
        }
    }
