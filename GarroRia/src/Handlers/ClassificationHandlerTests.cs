/*
 * Checks two ClassificationHandler behaviours against fixed expectations: how Classify maps a
 * number to class 0, 1 or 2, and whether a model loaded from Resources/Model.zip survives being
 * saved to a second path and reloaded. The model test runs load, save and load in that order on
 * one MLContext, then deletes the copy it wrote.
 */
using System.IO;
using SelleBex.Handlers;
using Microsoft.ML;
using Xunit;

namespace GarroRia.Handlers
{
    public class ClassificationHandlerTests
    {
        private readonly ClassificationHandler _classificationHandler;
        private const string ModelPath = "Resources/Model.zip";
        private const string ModelPathNew = "Resources/ModelNew.zip";

        public ClassificationHandlerTests()
        {
            _classificationHandler = new ClassificationHandler();
        }

        [Fact]
        public void ClassifyTest()
        {
            // The inputs sit on both sides of each boundary. The asserts expect 0 for -100, 0 and
            // 100. They expect 1 at 250000 and 250001 but not at 249000, and 2 at 1000000 and
            // 1000001 but not at 999999. So each lower bound is inclusive.
            var class1 = _classificationHandler.Classify(-100);
            var class2 = _classificationHandler.Classify(0);
            var class3 = _classificationHandler.Classify(100);
            var class4 = _classificationHandler.Classify(249000);
            var class5 = _classificationHandler.Classify(250000);
            var class6 = _classificationHandler.Classify(250001);
            var class7 = _classificationHandler.Classify(999999);
            var class8 = _classificationHandler.Classify(1000000);
            var class9 = _classificationHandler.Classify(1000001);

            Assert.Equal(0, class1);
            Assert.Equal(0, class2);
            Assert.Equal(0, class3);
            Assert.False(1 == class4);
            Assert.Equal(1, class5);
            Assert.True(1 == class6);
            Assert.False(2 == class7);
            Assert.Equal(2, class8);
            Assert.True(2 == class9);
        }

        [Fact]
        public void LoadSaveModelTest()
        {
            var mlContext = new MLContext();
            var currModel = _classificationHandler.LoadModel(mlContext, ModelPath);
            _classificationHandler.SaveModel(mlContext, currModel, ModelPathNew);
            var newModel = _classificationHandler.LoadModel(mlContext, ModelPathNew);

            // Only the runtime types are compared, so this shows that the copy loads as the same
            // kind of model, not that its contents match.
            Assert.Equal(currModel.GetType(), newModel.GetType());

            File.Delete(ModelPathNew);
        }
    }
}
