using System.Collections.Generic;

/// <summary>
/// Keeps a window of the last values, as many as the size it is built with, and gives their mean.
/// </summary>
public class Smoother
{
    private readonly Queue<float> mValues;

    public Smoother(int size)
    {
        mValues = new Queue<float>(size);
    }

    /// <summary>
    /// The mean of the values in the window, 0 while it is empty.
    /// </summary>
    public float GetSmoothValue()
    {
        if (0 == mValues.Count)
        {
            return 0;
        }

        float sum = 0;
        foreach (float value in mValues)
        {
            sum += value;
        }

        return sum / mValues.Count;
    }
}
