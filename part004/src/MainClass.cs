/// <summary>
/// Prints, one per line, each element of the array that Primitives.IndexGen returns for 10.
/// </summary>
public class MainClass {
    public static void Main() {
        APLClasses.Primitives pr = new APLClasses.Primitives();

        int[] numbers = pr.IndexGen(10);
        for (int j = 0; j < numbers.Length; j++) {
            System.Console.WriteLine(numbers[j]);
        }
    }
}
