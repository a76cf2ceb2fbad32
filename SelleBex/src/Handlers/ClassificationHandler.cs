/*
 * Maps a numeric value to one of three bands and saves or loads ML.NET models as files.
 */
using System.IO;
using Microsoft.ML;

namespace SelleBex.Handlers
{
    public class ClassificationHandler
    {
        const int GreenYellowBound = 250000;
        const int YellowRedBound = 1000000;
        public int Classify(float input)
        {
            // For example, 100000 gives 0, 500000 gives 1 and 1000000 gives 2; NaN fails both
            // comparisons and gives 2.
            if (input < GreenYellowBound)
                return 0;
            else return input < YellowRedBound ? 1 : 2;
        }

        public void SaveModel(MLContext mlContext, ITransformer model, string modelPath)
        {
            using (FileStream fileStream =
                new FileStream(modelPath, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                mlContext.Model.Save(model, null, fileStream);
            }
        }

        public ITransformer LoadModel(MLContext mlContext, string modelPath)
        {
            using (FileStream stream =
                new FileStream(modelPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return mlContext.Model.Load(stream, out _);
            }
        }
    }
}
