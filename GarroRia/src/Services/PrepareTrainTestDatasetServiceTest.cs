/*
 * Checks that PrepareTrainTestDatasetService.Prepare splits rows by the year of their start_date
 * into a training file and a test file. The test writes ten Unix timestamps to
 * manufacture_command_ex.csv in the dataset folder and calls Prepare on that folder. It then reads
 * trainDataset.csv and testDataset.csv back with CsvHandler and deletes all three files at the
 * end.
 */
using System;
using System.Data;
using System.IO;
using SelleBex.Handlers;
using SelleBex.Models;
using SelleBex.Services.PrepareClassifiers;
using Microsoft.Extensions.Logging;
using Moq;
using Xunit;

namespace GarroRia.Services
{
    public class PrepareTrainTestDatasetServiceTest
    {
        private readonly PrepareTrainTestDatasetService _service;
        private readonly string _pathBase;
        private readonly string _pathManufacture;
        private readonly string _pathTrain;
        private readonly string _pathTest;
        private readonly CsvHandler _csvHandler;
        private readonly DataTableHandler _dataTableHandler;
        private const string PrepareTrainTest = "prepareTrainTest";

        public PrepareTrainTestDatasetServiceTest()
        {
            ILogger<PrepareTrainTestDatasetService> logger = new Mock<ILogger<PrepareTrainTestDatasetService>>().Object;
            _service = new PrepareTrainTestDatasetService(logger);

            _pathBase = Path.Combine("Resources/Datasets/", PrepareTrainTest);
            _pathManufacture = Path.Combine(_pathBase, "manufacture_command_ex.csv");
            _pathTrain = Path.Combine(_pathBase, "trainDataset.csv");
            _pathTest = Path.Combine(_pathBase, "testDataset.csv");

            _csvHandler = new CsvHandler();
            _dataTableHandler = new DataTableHandler();
        }

        [Fact]
        public void PrepareTest()
        {
            // The timestamps sit near the edges of each year. testTimeStart is the last second
            // before 2014 and oneYearDifference falls one hour into 2015, so they bracket the 2014
            // rows. testTimeStartYearLater and oneYearDifference2 bracket the 2016 rows the same
            // way. The asserts therefore show whether rows just outside a year are left out.
            long testTimeStart = UnixTimestamp.FromDateTime(new DateTime(2013, 12, 31, 23, 59, 59)).SecondsSinceEpoch;
            long trainTimeStart = UnixTimestamp.FromDateTime(new DateTime(2014, 1, 1, 1, 0, 0)).SecondsSinceEpoch;
            long trainTimeMid = UnixTimestamp.FromDateTime(new DateTime(2014, 6, 1, 1, 0, 0)).SecondsSinceEpoch;
            long trainTimeEnd = UnixTimestamp.FromDateTime(new DateTime(2014, 12, 31, 23, 59, 59)).SecondsSinceEpoch;

            long oneYearDifference = UnixTimestamp.FromDateTime(new DateTime(2015, 1, 1, 1, 0, 0)).SecondsSinceEpoch;
            long testTimeStartYearLater =
                UnixTimestamp.FromDateTime(new DateTime(2015, 12, 31, 23, 59, 59)).SecondsSinceEpoch;
            long trainTimeStartYearLater =
                UnixTimestamp.FromDateTime(new DateTime(2016, 1, 1, 1, 0, 0)).SecondsSinceEpoch;
            long trainTimeMidYearLater =
                UnixTimestamp.FromDateTime(new DateTime(2016, 6, 1, 1, 0, 0)).SecondsSinceEpoch;
            long trainTimeEndYearLater =
                UnixTimestamp.FromDateTime(new DateTime(2016, 12, 31, 23, 59, 59)).SecondsSinceEpoch;
            long oneYearDifference2 = UnixTimestamp.FromDateTime(new DateTime(2017, 1, 1, 1, 0, 0)).SecondsSinceEpoch;

            DataTable dt = new DataTable();
            // Added without a type, the column holds strings, so each long is stored as its
            // decimal text, which is the form the asserts compare against.
            dt.Columns.Add("start_date");
            dt.Rows.Add(testTimeStart);
            dt.Rows.Add(trainTimeStart);
            dt.Rows.Add(trainTimeMid);
            dt.Rows.Add(trainTimeEnd);
            dt.Rows.Add(oneYearDifference);
            dt.Rows.Add(testTimeStartYearLater);
            dt.Rows.Add(trainTimeStartYearLater);
            dt.Rows.Add(trainTimeMidYearLater);
            dt.Rows.Add(trainTimeEndYearLater);
            dt.Rows.Add(oneYearDifference2);

            _dataTableHandler.DataTableToFile(dt, _pathManufacture, true, ",");
            // With 2014 as the first two arguments and 2016 as the last two, the asserts expect
            // training rows only from 2014 and test rows only from 2016.
            _service.Prepare(2014, 2014, 2016, 2016, _pathBase);

            DataTable dtTrain = _csvHandler.CsvToDataTable(_pathTrain);
            DataTable dtTest = _csvHandler.CsvToDataTable(_pathTest);

            // Rows are expected in the order they were written, and the 2015 rows appear in
            // neither file.
            Assert.Equal(trainTimeStart.ToString(), dtTrain.Rows[0][0].ToString());
            Assert.Equal(trainTimeMid.ToString(), dtTrain.Rows[1][0].ToString());
            Assert.Equal(trainTimeEnd.ToString(), dtTrain.Rows[2][0].ToString());
            Assert.Equal(trainTimeStartYearLater.ToString(), dtTest.Rows[0][0].ToString());
            Assert.Equal(trainTimeMidYearLater.ToString(), dtTest.Rows[1][0].ToString());
            Assert.Equal(trainTimeEndYearLater.ToString(), dtTest.Rows[2][0].ToString());
            // Each file must hold exactly three rows, so every boundary timestamp outside 2014 and
            // 2016 must have been dropped.
            Assert.Equal(3, dtTrain.Rows.Count);
            Assert.Equal(3, dtTest.Rows.Count);

            File.Delete(_pathManufacture);
            File.Delete(_pathTrain);
            File.Delete(_pathTest);
        }
    }
}
