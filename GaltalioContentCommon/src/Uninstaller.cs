/*
 * Removes the user assignments of every curriculum listed in the content assembly's embedded
 * Curricula.xml, within one InstallHelper transaction. Run begins the transaction and deletes the
 * UserCurricula rows. Dispose commits after success, while an exception rolls back in Run and
 * propagates. Curriculum, activity and module rows stay in the database.
 */
using System;
using System.Data;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Galtalio.Content.Common
{
    public class Uninstaller : IDisposable
    {
        #region Class Variables

        protected InstallHelper _helper;
        protected System.Xml.XmlDocument curricula;

        private Assembly _assembly;
        private string _uid = "blank";
        #endregion

        #region Constructor

        public Uninstaller(Assembly assembly)
        {
            _assembly = assembly;
            object[] guidAttr = _assembly.GetCustomAttributes(typeof(GuidAttribute), false);
            if (guidAttr.Length > 0)
            {
                _uid = ((GuidAttribute)guidAttr[0]).Value;
            }
        }

        #endregion

        #region Public Functions

        public virtual bool Run(IDbConnection db)
        {
            bool result = true;
            try
            {
                _helper = new InstallHelper(db);
                this.curricula = _helper.getResourceXml("Curricula.xml", _assembly);
                uninstallUserCurricula();
            }
            catch (Exception exp)
            {
                // Rolling back clears the transaction, so the commit later attempted by Dispose
                // does nothing.
                if (_helper != null)
                    _helper.Finish(false);
                throw exp;
            }
            return result;
        }

        public virtual void Dispose()
        {
            if (_helper != null)
                _helper.Finish(true);
        }

        #endregion

        #region Private Functions

        //OPS2038
        private void uninstallUserCurricula()
        {
            string table = "Curriculum";
            string sqlDelete = "Delete from UserCurricula where CurriculumID = @CurriculumID";

            foreach (System.Xml.XmlNode node in this.curricula.DocumentElement.ChildNodes)
            {
                string curriculumUID = node.SelectSingleNode(table + "UID").InnerText;
                int curriculumID = _helper.TableUIDExists(table, table, curriculumUID);

                // Curricula not found in the database give -1 and are skipped.
                if (curriculumID > 0)
                {
                    Hashtable curriculumHash = new Hashtable();
                    // The key built from table is CurriculumID, matching @CurriculumID in the
                    // delete statement.
                    curriculumHash.Add(table + "ID", curriculumID);                    
                    _helper.TableInsert(sqlDelete, curriculumHash);
                }
            }
        }

        #endregion
    }
}
