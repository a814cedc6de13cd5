/*
 * Declares data operations, beyond those of IDataMgr, for products, curricula, modules, activities
 * and training records. Queries that return void take a DataTable from the caller, so the caller
 * creates the table and keeps ownership of it while the call puts results into it. Queries over a
 * period also take start and end dates together with a user id. Set methods either return an Int32
 * or nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Galtalio.Desktop.Data;

namespace EvroRo.Data
{
    public interface IDataMgrCTV : IDataMgr
    {
        void DDM_GetLessonPlan(Int32 userid, DataTable plan);
        void DDM_GetProducts(DataTable products);
        Int32 DDM_SetProduct(string ProductUID, string Name, string Description, string Path, string Version, string License, int Status, int Reportable, string Note);
        void DDM_SetUserCurriculum(Int32 UserID, Int32 CurriculumID, Int32 AssignorID, Boolean Delete);
        void DDM_SetProductStatus(Int32 ProductID, string Version, string License, Int32 Status, Int32 Reportable, string Note);
        void DDM_DeleteProduct(Int32 ProductID);
        void DDM_GetPrintCertView(DataTable results, DateTime start, DateTime end, Int32 userid);
        void DDM_SetTrainingRecord(Int32 TraineeID, Int32 CompetentPersonID, string Activity, string Description, string Location, Int32 Duration, string Score, DateTime CompletedDate, Int32 CreatorID);
        void DDM_GetTrainingRecords(DataTable records, DateTime start, DateTime end, Int32 userid);
        void DDM_DeleteTrainingRecord(Int32 RecordID);
        /// <summary>
        /// Table and column are both named by plain strings, and the matching values come back as a
        /// string list instead of a DataTable.
        /// </summary>
        IList<string> DDM_GetUniqueColumnInfo(string table, string column);
        void DDM_GetUserCombinedTrainingView(DataTable records, DateTime start, DateTime end, Int32 userid);
        IList<Int32> DDM_GetUserIDsWithTraining();
        Int32 DDM_SetCurriculum(string name, string description, string guid, Int32 isassignable);
        Int32 DDM_SetActivity(string name, string description, string guid);
        Int32 DDM_SetModule(string name, string description, string url, Int32 duration, Int32 expirationDays, Int32 supervisorID, Int32 productID, string guid);
        void DDM_GetModules(DataTable modules);
        void DDM_SetModuleDimensions(Int32 moduleid, string width, string height);
        void DDM_SetTableColumnName(Int32 id, string table, string value);
        Int32 DDM_GetCurriculumIDByProductID(Int32 productID);
    }
}
