/*
 * Takes a trained ML.NET ITransformer and a dataset stream and returns ManufacturePriority
 * results.
 */
using SelleBex.Models;
using Microsoft.ML;
using System.Collections.Generic;
using System.IO;

namespace SelleBex.Services.Classification
{
    public interface IClassificationService
    {
        IEnumerable<ManufacturePriority> Call(ITransformer model, Stream dataset);
    }
}
