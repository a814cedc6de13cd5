/*
 * Installs the curricula, activities and modules described by XML resources embedded in a content
 * assembly into the caller's database, all inside one InstallHelper transaction. Run begins the
 * transaction, loads Curricula.xml, Activities.xml and Modules.xml, then installs the three kinds
 * in that order. The order matters because activity links look up curriculum IDs and module links
 * look up activity IDs by UID. Items already present by UID are not inserted again, so a second
 * run adds only what is missing. Even so, curriculum assignments to users are topped up and
 * existing modules are reassigned to this product. Success is committed when the Installer is
 * disposed; an exception rolls everything back in Run and propagates.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Data;

namespace Galtalio.Content.Common
{
    public class Installer : IDisposable
    {
        #region Class Variables

        protected InstallHelper _helper;
        /// <summary>
        /// Loaded by Run. If the assembly has no matching resource this is null, which makes the
        /// install step that walks it throw and so roll back.
        /// </summary>
        protected XmlDocument curricula;
        protected XmlDocument activities;
        protected XmlDocument modules;

        private Assembly _assembly;
        /// <summary>
        /// GuidAttribute value of the assembly, in the case it is stored, or "blank". It is used to
        /// find this product's row in the Product table.
        /// </summary>
        private string _uid = "blank";

        #endregion

        #region Constructor

        public Installer(Assembly assembly)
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
            // Stays true; failure is signalled only by the exception rethrown below.
            bool result = true;
            try
            {
                // Begins the transaction that Dispose commits once all three install steps have
                // finished.
                _helper = new InstallHelper(db);
                this.curricula = _helper.getResourceXml("Curricula.xml", _assembly);
                this.activities = _helper.getResourceXml("Activities.xml", _assembly);
                this.modules = _helper.getResourceXml("Modules.xml", _assembly);

                this.installCurricula();
                this.installActivities();
                this.installModules();
            }
            catch (Exception exp)
            {
                // Rolls back and clears the helper's transaction, so the commit that Dispose
                // attempts afterwards has nothing to commit.
                if (_helper != null)
                    _helper.Finish(false);
                throw exp;
            }
            return result;
        }

        /// <summary>
        /// Commits only after a successful Run: with no Run the helper is null, and after a failed
        /// Run its transaction is already gone.
        /// </summary>
        public virtual void Dispose()
        {
            if (_helper != null)
                _helper.Finish(true);
        }

        #endregion

        #region Private Functions

        private void installCurricula()
        {
            string table = "Curriculum";

            string sqlInsert = "INSERT INTO Curriculum ( CurriculumUID, Name, Description, IsAssignable ) " +
                    "Values ( @CurriculumUID, @Name, @Description, @IsAssignable )";

            // Each child of the root element is one curriculum, with CurriculumUID, Name,
            // Description and IsAssignable children.
            foreach (XmlNode node in this.curricula.DocumentElement.ChildNodes)
            {
                string curriculumUID = node.SelectSingleNode(table + "UID").InnerText;

                // TableUIDExists returns -1 when the row is absent, and an ID of 0 is treated the
                // same way, so either case leads to an insert.
                if (_helper.TableUIDExists(table, table, curriculumUID) <= 0)
                {
                    Hashtable curriculumHash = new Hashtable();
                    curriculumHash.Add(table + "UID", curriculumUID);
                    curriculumHash.Add("Name", node.SelectSingleNode("Name").InnerText);
                    curriculumHash.Add("Description", node.SelectSingleNode("Description").InnerText);
                    // The IsAssignable text must parse as an integer, such as 1 or 0. Text like
                    // true throws FormatException, which rolls back the whole install.
                    curriculumHash.Add("IsAssignable", Convert.ToInt32(node.SelectSingleNode("IsAssignable").InnerText));
                    _helper.TableInsert(sqlInsert, curriculumHash);
                }
                // Called for new and existing curricula alike, so a rerun gives the curriculum to
                // users added since the last install.
                this.addUserCurricula(curriculumUID);
            }
        }

        //OPS2038
        private void addUserCurricula(string guid)
        {
            //Assign the curriculum to every user that doesn't have it yet
            int curriculaID = _helper.TableUIDExists("Curriculum", "Curriculum", guid);
            // All qualifying users are read into memory before any insert, so the inserts never
            // run while the select's reader is open.
            string sqlSelect = "Select UserID from Users where UserID not in (Select UserID from UserCurricula where CurriculumID = @CurriculumID group by UserID)";

            Hashtable curriculaHash = new Hashtable();
            curriculaHash.Add("CurriculumID", curriculaID);
            ArrayList results = _helper.TableSelect(sqlSelect, curriculaHash);

            // One hashtable is cleared and refilled for each user; each assignment gets a fresh
            // GUID and an AssignorID of 0.
            foreach (object[] result in results)
            {
                string sqlUCRInsert = "Insert into UserCurricula (UserCurriculaUID,UserID,CurriculumID,AssignorID)  Values (@UserCurriculaUID, @UserID, @CurriculumID, @AssignorID);";
                curriculaHash.Clear();
                curriculaHash.Add("UserCurriculaUID", Guid.NewGuid().ToString());
                curriculaHash.Add("UserID", Convert.ToInt32(result[0]));
                curriculaHash.Add("CurriculumID", curriculaID);
                curriculaHash.Add("AssignorID", 0);
                _helper.TableInsert(sqlUCRInsert, curriculaHash);
            }
        }

        private void installActivities()
        {
            string table = "Activity";

            //1. Install the Activities
            string sqlInsert = "INSERT INTO Activity ( ActivityUID, Name, Description, Subject, Objectives, TeachingMethods, CourseMaterial, EvaluationMethod, EstimatedMinutesMin, EstimatedMinutesMax ) " +
                    "Values ( @ActivityUID, @Name, @Description, @Subject, @Objectives, @TeachingMethods, @CourseMaterial, @EvaluationMethod, @EstimatedMinutesMin, @EstimatedMinutesMax )";

            // Each child of the root is one activity. All of its text fields, including the minute
            // estimates, are passed as strings. Links to curricula are added only when the
            // activity itself is newly inserted.
            foreach (XmlNode node in this.activities.DocumentElement.ChildNodes)
            {
                string activityUID = node.SelectSingleNode(table + "UID").InnerText;

                //Skip over the activity if it already exists in the database table
                if (_helper.TableUIDExists(table, table, activityUID) <= 0)
                {
                    Hashtable activityHash = new Hashtable();
                    activityHash.Add(table + "UID", activityUID);
                    activityHash.Add("Name", node.SelectSingleNode("Name").InnerText);
                    activityHash.Add("Description", node.SelectSingleNode("Description").InnerText);
                    activityHash.Add("Subject",node.SelectSingleNode("Subject").InnerText);
                    activityHash.Add("Objectives", node.SelectSingleNode("Objectives").InnerText);
                    activityHash.Add("TeachingMethods",node.SelectSingleNode("TeachingMethods").InnerText);
                    activityHash.Add("CourseMaterial",node.SelectSingleNode("CourseMaterial").InnerText);
                    activityHash.Add("EvaluationMethod", node.SelectSingleNode("EvaluationMethod").InnerText);
                    activityHash.Add("EstimatedMinutesMin", node.SelectSingleNode("EstimatedMinutesMin").InnerText);
                    activityHash.Add("EstimatedMinutesMax",node.SelectSingleNode("EstimatedMinutesMax").InnerText);

                    _helper.TableInsert(sqlInsert, activityHash);

                    //Access installed activity ID
                    int activityID = _helper.TableUIDExists(table, table, activityUID);

                    //Get relivant curricula activiites, for current activity processing
                    XmlNodeList currActivities = curricula.SelectNodes("/Curricula/Curriculum/Activity");

                    //Process all required curricula activities for activity processing
                    foreach (XmlNode currActivity in currActivities)
                    {
                        //Find relivant curricula activities, for current activity, for supplemental curricula processing
                        if (activityUID == currActivity.SelectSingleNode(table + "UID").InnerText)
                        {
                            //2. Install any relevant Curricula Activities (supplemental data)
                            string sqlCIVInsert = "INSERT INTO CurriculumActivities ( CurriculumActivityUID, CurriculumID, ActivityID, SortOrder, Status ) " +
                                    "Values ( @CurriculumActivityUID, @CurriculumID, @ActivityID, @SortOrder, @Status )";

                            // activityHash is reused, and Clear removes the activity's fields
                            // before the link row is built. The CurriculumID comes from the parent
                            // Curriculum's CurriculumUID. Because curricula were installed first,
                            // any curriculum listed in Curricula.xml resolves; otherwise -1 is
                            // stored. An activity listed under two curricula gets two link rows.
                            activityHash.Clear();
                            activityHash.Add("CurriculumActivityUID", Guid.NewGuid().ToString());
                            activityHash.Add("CurriculumID", _helper.TableUIDExists("Curriculum", "Curriculum", currActivity.ParentNode.SelectSingleNode("CurriculumUID").InnerText));
                            activityHash.Add("ActivityID", activityID);
                            // Sort and Enabled are copied as text into SortOrder and Status.
                            activityHash.Add("SortOrder", currActivity.SelectSingleNode("Sort").InnerText);
                            activityHash.Add("Status", currActivity.SelectSingleNode("Enabled").InnerText);

                            _helper.TableInsert(sqlCIVInsert, activityHash);
                        }
                    }
                }
            }
        }

        private void installModules()
        {
            string table = "Module";

            //Installing all the modules...
            string sqlInsert = "INSERT INTO Module ( ModuleUID, Name, Description, URL, Duration, ExpirationDays, ProductID, SupervisorID ) " +
                    "Values ( @ModuleUID, @Name, @Description, @URL, @Duration, @ExpirationDays, @ProductID, @SupervisorID )";

            // Stays 0 when no administrator exists, since min(UserID) over no rows gives one row
            // containing DBNull.
            int adminID = 0;

            // Picks the lowest UserID holding a permission in the Administrator role; that user
            // becomes the supervisor of each newly inserted module.
            string sqlAdminSelect = "Select min(UserID) From Permission Join Role on Role.RoleID = Permission.RoleID Where Role.Name = @AdminRole";

            Hashtable adminRoleHash = new Hashtable();
            adminRoleHash.Add("AdminRole", "Administrator"); 
            ArrayList adminResults = _helper.TableSelect(sqlAdminSelect, adminRoleHash);

            if (adminResults.Count > 0 && !(((object[])adminResults[0])[0] is DBNull))
            {
                adminID = Convert.ToInt32(((object[])adminResults[0])[0]);
            }

            // Each child of the root is one module. A new module is inserted with its properties,
            // media and activity links; an existing one only has its ProductID reassigned.
            foreach (XmlNode node in this.modules.DocumentElement.ChildNodes)
            {
                string moduleUID = node.SelectSingleNode(table + "UID").InnerText;
                if (_helper.TableUIDExists(table, table, moduleUID) <= 0)
                {
                    Hashtable moduleHash = new Hashtable();
                    moduleHash.Add(table + "UID", moduleUID);
                    moduleHash.Add("Name", node.SelectSingleNode("Name").InnerText);
                    moduleHash.Add("Description", node.SelectSingleNode("Description").InnerText);
                    moduleHash.Add("URL", node.SelectSingleNode("URL").InnerText);
                    moduleHash.Add("Duration", node.SelectSingleNode("Duration").InnerText);
                    // The XML element Expiration feeds the ExpirationDays column.
                    moduleHash.Add("ExpirationDays", node.SelectSingleNode("Expiration").InnerText);
                    // Product ID looked up by this assembly's GUID; it is -1 when no Product row
                    // has that UID.
                    moduleHash.Add("ProductID", _helper.TableUIDExists("Product", "Product", _uid));
                    moduleHash.Add("SupervisorID", adminID);

                    _helper.TableInsert(sqlInsert, moduleHash);

                    // Looked up again by UID to get the ID the database assigned to the row just
                    // inserted.
                    int moduleID = _helper.TableUIDExists(table, table, moduleUID);

                    // Only children named Property or Media produce rows; the module's other
                    // elements are ignored in this loop.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        //Module Property installation
                        if (child.Name == "Property")
                        {
                            //1. Install the Properties
                            string sqlPPInsert = "INSERT INTO ModuleProperties ( PropertyUID, ModuleID, TypeName, Name, Value ) " +
                                    "Values ( @PropertyUID, @ModuleID, @TypeName, @Name, @Value)";

                            moduleHash.Clear();
                            moduleHash.Add("PropertyUID", Guid.NewGuid().ToString());
                            moduleHash.Add("ModuleID", moduleID);
                            moduleHash.Add("TypeName", child.SelectSingleNode("Type").InnerText);
                            moduleHash.Add("Name", child.SelectSingleNode("Name").InnerText);
                            moduleHash.Add("Value", child.SelectSingleNode("Value").InnerText);

                            _helper.TableInsert(sqlPPInsert, moduleHash);
                        }
                        //Module Media installation
                        else if (child.Name == "Media")
                        {
                            string sqlMOInsert = "INSERT INTO ModuleMedia ( MediaUID, ModuleID, Name, Type, Size, Data ) " +
                                    "Values ( @MediaUID, @ModuleID, @Name, @Type, @Size, @Data)";

                            moduleHash.Clear();
                            moduleHash.Add("MediaUID", Guid.NewGuid().ToString());
                            moduleHash.Add("ModuleID", moduleID);
                            moduleHash.Add("Name", child.SelectSingleNode("Name").InnerText);
                            moduleHash.Add("Type", child.SelectSingleNode("Type").InnerText);
                            // Media content is base64 text. Size is the decoded byte count: for
                            // example, 8 base64 characters without padding decode to 6 bytes, so
                            // Size is 6.
                            byte[] file = Convert.FromBase64String(child.SelectSingleNode("File").InnerText);
                            moduleHash.Add("Size", file.Length);
                            moduleHash.Add("Data", file);

                            _helper.TableInsert(
                                    sqlMOInsert,
                                    moduleHash);
                        }
                    }

                    //Get relivant curricula modules, for current module processing
                    XmlNodeList currModules = activities.SelectNodes("/Activities/Activity/Module");

                    //Process all required Activity Modules for activity processing
                    foreach (XmlNode currModule in currModules)
                    {
                        //Find relivant curricula modules, for current module, for supplemental activity processing
                        if (moduleUID == currModule.SelectSingleNode(table + "UID").InnerText)
                        {
                            //2. Install any relevant activity modules (supplemental data)
                            string sqlAMSInsert = "INSERT INTO ActivityModules ( ActivityModuleUID, ActivityID, ModuleID,  SortOrder, Status ) " +
                                "Values ( @ActivityModuleUID, @ActivityID, @ModuleID,  @SortOrder, @Status )";

                            // moduleHash is cleared and reused for each link. The ActivityID comes
                            // from the parent Activity's ActivityUID. installActivities ran first,
                            // so activities in Activities.xml resolve and any other gives -1. A
                            // module listed under several activities gets one ActivityModules row
                            // per listing.
                            moduleHash.Clear();
                            moduleHash.Add("ActivityModuleUID", Guid.NewGuid().ToString());
                            moduleHash.Add("ActivityID", _helper.TableUIDExists("Activity", "Activity", currModule.ParentNode.SelectSingleNode("ActivityUID").InnerText));
                            moduleHash.Add("ModuleID", moduleID);
                            moduleHash.Add("SortOrder", currModule.SelectSingleNode("Sort").InnerText);
                            moduleHash.Add("Status", currModule.SelectSingleNode("Enabled").InnerText);

                            _helper.TableInsert(sqlAMSInsert, moduleHash);
                        }
                    }                    
                }
                else
                {
                    // A module that is already installed is only reassigned to this product; its
                    // properties, media and activity links are left as they are.
                    string sqlModuleUpdate = "Update Module set ProductID = @ProductID where ModuleID = @ModuleID;";
                    int moduleUpdateID = _helper.TableUIDExists(table, table, moduleUID);

                    Hashtable updateModuleHash = new Hashtable();
                    updateModuleHash.Add("ProductID", _helper.TableUIDExists("Product", "Product", _uid));
                    updateModuleHash.Add("ModuleID", moduleUpdateID);

                    // TableInsert runs any non-query statement, here the update.
                    _helper.TableInsert(sqlModuleUpdate, updateModuleHash);
                }
            }
        }

        #endregion
    }
}
