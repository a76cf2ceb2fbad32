/*
 * Pulls five result sets from a SQL Server database and stores each one as a CSV in the company's
 * dataset folder. Import opens one connection and runs the stock load, stock price, complexity,
 * manufacture command and children-of-command queries in that order through ExecuteQuery. It hands
 * each filled DataTable to DataTableHandler for writing. Before the children table is written, one
 * column is renamed. CompanyFolder keeps the target folder inside the datasets root. These are the
 * five files that PrepareClassificationDatasetService later checks for before it runs its script.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SelleBex.Constants;
using SelleBex.Handlers;
using Microsoft.Extensions.Logging;

namespace SelleBex.Services.PrepareData
{
	public class ImportDatasetsService : IImportDatasetsService
	{
		//------------------------------------------------------------------
		//	children of manufacture command
		//------------------------------------------------------------------
		private const string MaterialSelect =
			"SELECT TabKvazby.ID,VKVazbyVyssiKmenZbozi.CisloZbozi AS id, VKVazbyVyssiKmenZbozi.nazev1 AS name, VKVazbyNizsiKmenZbozi.material, VKVazbyNizsiKmenZbozi.CisloZbozi AS id_down, VKVazbyNizsiKmenZbozi.nazev1 AS name_down,TabKvazby.mnozstvi AS amount FROM TabKvazby LEFT OUTER JOIN TabCzmeny VKVazbyZmenaOdCZmeny ON TabKvazby.ZmenaOd = VKVazbyZmenaOdCZmeny.ID LEFT OUTER JOIN TabCzmeny VKVazbyZmenaDoCZmeny ON TabKvazby.ZmenaDo = VKVazbyZmenaDoCZmeny.ID LEFT OUTER JOIN TabKmenZbozi VKVazbyVyssiKmenZbozi ON VKVazbyVyssiKmenZbozi.ID = TabKvazby.vyssi LEFT OUTER JOIN TabZakazModif VKVazbyZakazModif ON VKVazbyZakazModif.ID = TabKvazby.IDZakazModif LEFT OUTER JOIN TabCVariant VKVazbyVyssiCVariant ON VKVazbyVyssiCVariant.ID = TabKvazby.IDVarianta LEFT OUTER JOIN TabKmenZbozi VKVazbyNizsiKmenZbozi ON TabKvazby.nizsi = VKVazbyNizsiKmenZbozi.ID  WHERE (((TabKvazby.IDZakazModif IS NOT NULL OR VKVazbyZmenaOdCZmeny.platnostTPV = 1 AND VKVazbyZmenaOdCZmeny.datum <= GETDATE() AND( VKVazbyZmenaDoCZmeny.platnostTPV = 0 OR TabKvazby.ZmenaDo IS NULL OR(VKVazbyZmenaDoCZmeny.platnostTPV=1 AND VKVazbyZmenaDoCZmeny.datum > GETDATE())) )))";

		//------------------------------------------------------------------
		//	complexity
		//------------------------------------------------------------------
		private const string SlozitostSelect =
			"SELECT VPostupKmenZbozi.Nazev1 AS nazev1, tabPostup.nazev,tabPostup.tac_N AS TAC,VPostupKmenZbozi.CisloZbozi AS id FROM TabPostup LEFT OUTER JOIN TabCzmeny VPostupCZmenyOd ON TabPostup.ZmenaOd=VPostupCZmenyOd.ID LEFT OUTER JOIN TabCzmeny VPostupCZmenyDo ON TabPostup.ZmenaDo=VPostupCZmenyDo.ID LEFT OUTER JOIN TabKmenZbozi VPostupKmenZbozi ON TabPostup.dilec=VPostupKmenZbozi.ID LEFT OUTER JOIN TabCPraco VPostupCPraco ON TabPostup.pracoviste=VPostupCPraco.ID WHERE (((TabPostup.IDZakazModif IS NOT NULL OR  VPostupCZmenyOd.platnostTPV=1 AND VPostupCZmenyOd.datum<=GETDATE() AND(VPostupCZmenyDo.platnostTPV=0 OR TabPostup.ZmenaDo IS NULL OR (VPostupCZmenyDo.platnostTPV=1 AND VPostupCZmenyDo.datum>GETDATE())) )))";

		//------------------------------------------------------------------
		//	stock load
		//------------------------------------------------------------------
		private const string StockLoadSelect =
			@" SELECT KMEN.CisloZbozi AS id, KMEN.Nazev1 AS product_name, KMEN.SkupZbo AS store_group, POHYBY.druhPohybuZbo AS load_unload, POHYBY.mnozstvi AS amount, POHYBY.mnozstviDruhove AS sign_amount,POHYBY.skutecneDatReal_X AS date,POHYBY.skutecneDatReal_Y AS year, POHYBY.skutecneDatReal_M AS month, POHYBY.skutecneDatReal_D AS day, POHYBY.CisloZakazky AS order_id FROM TabStavSkladu SKLAD JOIN TabKmenZbozi KMEN ON SKLAD.IDkmenZbozi = KMEN.ID INNER JOIN TabPohybyZbozi AS POHYBY ON POHYBY.IDZboSklad = SKLAD.ID WHERE POHYBY.DruhPohybuZbo >= 0 AND POHYBY.DruhPohybuZbo <= 4 AND KMEN.Dilec = 1AND DruhPohybuZbo >= 0 AND DruhPohybuZbo <= 4";

		//------------------------------------------------------------------
		//	manufacture command
		//------------------------------------------------------------------
		private const string ManufactureSelect =
			"SELECT TabPrikaz.ID AS idd, TabPrikaz.kusy_ciste AS amount_clear, TabPrikaz.kusy_zad AS amount, VPrikazKmenZbozi.SkupZbo AS store_group, VPrikazKmenZbozi.CisloZbozi AS product_id, VPrikazKmenZbozi.Nazev1 AS product_name, VPrikazZakazka.ID AS order_id,tabPrikaz.plan_zadani AS planed_start, tabPrikaz.plan_ukonceni AS planed_end, tabPrikaz.zadani_X AS start_date, tabPrikaz.ukonceni_X AS end_date, tabPrikaz.kusy_odved AS amount_produced, tabPrikaz.kusy_zmet AS amount_rejected, (SELECT P.RadaPrikaz FROM TabPrikaz P WHERE P.ID=TabPrikaz.IDPrikazVyssi) as superior_command FROM TabPrikaz LEFT OUTER JOIN TabKmenZbozi VPrikazKmenZbozi ON VPrikazKmenZbozi.ID=TabPrikaz.IDTabKmen LEFT OUTER JOIN TabZakazModifDilce VPrikazZakazModifDilce ON VPrikazZakazModifDilce.IDZakazModif=TabPrikaz.IDZakazModif AND VPrikazZakazModifDilce.IDKmenZbozi=TabPrikaz.IDTabKmen LEFT OUTER JOIN TabZakazka VPrikazZakazka ON VPrikazZakazka.ID=TabPrikaz.IDZakazka where ((SkupZbo >= 200 AND SkupZbo < 300))";


		//------------------------------------------------------------------
		//	manufacture command stock price
		//------------------------------------------------------------------
		private const string StockPriceSelect =
			"SELECT VZKalkulaceKmenZbozi.CisloZbozi AS id,TabZKalkulace.Celkem AS manufacture_cost FROM TabZKalkulace LEFT OUTER JOIN TabKmenZbozi VZKalkulaceKmenZbozi ON TabZKalkulace.Dilec=VZKalkulaceKmenZbozi.ID";

		private readonly ILogger<ImportDatasetsService> _logger;

		public ImportDatasetsService(ILogger<ImportDatasetsService> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Writes five CSVs with headers and comma separators into the company folder. An exception
		/// from any query leaves earlier files already written; the connection is disposed.
		/// </summary>
		public void Import(string connectionString, string company)
		{
			_logger.LogInformation("Starting importing datasets.");
			// Resolved before the connection opens, so an invalid company name throws without
			// touching the database.
			var path = CompanyFolder(company);
			var dataTableHandler = new DataTableHandler();
			using var conn = new SqlConnection(connectionString);
			// Opened once and shared by all five queries. ExecuteQuery expects it to be open
			// already.
			conn.Open();
			_logger.LogInformation("Connected to db.");
			// The stock load query keeps movements whose DruhPohybuZbo is 0 to 4, and only on
			// items with Dilec = 1. Each result is read whole into memory before its file is
			// written.
			dataTableHandler.DataTableToFile(ExecuteQuery(StockLoadSelect, conn),
				Path.Combine(path, PathConstants.StockLoad), true, ",");
			dataTableHandler.DataTableToFile(ExecuteQuery(StockPriceSelect, conn),
				Path.Combine(path, PathConstants.StockPrice), true, ",");
			dataTableHandler.DataTableToFile(ExecuteQuery(SlozitostSelect, conn),
				Path.Combine(path, PathConstants.Slozitost), true, ",");
			// Only commands whose SkupZbo is at least 200 and below 300 are selected. For example,
			// 250 is kept and 300 is dropped.
			dataTableHandler.DataTableToFile(ExecuteQuery(ManufactureSelect, conn),
				Path.Combine(path, PathConstants.ManufactureCommand), true, ",");
			// Like the complexity query, this one keeps rows that have an IDZakazModif. It also
			// keeps rows whose starting change is valid and dated no later than now, provided the
			// ending change is missing, not valid, or dated after now.
			var materialDataTable = ExecuteQuery(MaterialSelect, conn);
            // The query returns TabKvazby.ID and a second column aliased id. The names clash, so
            // Fill stores the second one as id1. Renaming it gives the written file an id header.
            // If no id1 column exists, the indexer returns null and this line throws.
            materialDataTable.Columns["id1"].ColumnName = "id";
			dataTableHandler.DataTableToFile(materialDataTable, Path.Combine(path, PathConstants.Material), true, ",");
			_logger.LogInformation("Datasets imported.");
			// On an error path the using declaration closes the connection instead.
			if (conn.State == ConnectionState.Open) conn.Close();
			_logger.LogInformation("Disconnected from db.");
		}

		/// <summary>
		/// Same guard as in the other services. For example, "acme" yields a path under the
		/// datasets root, while "../x" throws ArgumentException before any query runs.
		/// </summary>
		private static string CompanyFolder(string company)
		{
			var basePath = Path.GetFullPath(PathConstants.Datasets);
			var folder = Path.GetFullPath(Path.Combine(basePath, company));
			if (!folder.StartsWith(basePath, StringComparison.Ordinal))
				throw new ArgumentException("Invalid company name.", nameof(company));
			return Path.Combine(PathConstants.Datasets, company);
		}

		/// <summary>
		/// Fills a fresh DataTable over the already open connection. Fill leaves an open connection
		/// open, so the next query can reuse it. The command keeps the SqlCommand default timeout
		/// of 30 seconds, and a query that runs longer throws.
		/// </summary>
		private DataTable ExecuteQuery(string selectQuery, SqlConnection connection)
		{
			var dataTable = new DataTable();
			var command = new SqlCommand(selectQuery, connection);
			using (var adapter = new SqlDataAdapter(command))
			{
				adapter.Fill(dataTable);
			}

			return dataTable;
		}
	}
}
