namespace Galtalio.Desktop.Data.dsSessionTableAdapters {
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.ComponentModel.DesignerAttribute("Microsoft.VSDesigner.DataSource.Design.TableAdapterDesigner, Microsoft.VSDesigner" +
        ", Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "2.0.0.0")]
    public class SessionInteractionsTableAdapter : global::System.ComponentModel.Component {
        
        private global::System.Data.SQLite.SQLiteDataAdapter _adapter;
        
        private global::System.Data.SQLite.SQLiteConnection _connection;
        
        private global::System.Data.SQLite.SQLiteCommand[] _commandCollection;

        private bool _clearBeforeFill;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public SessionInteractionsTableAdapter() {
            this.ClearBeforeFill = true;
        }        

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Data.SQLite.SQLiteDataAdapter Adapter {
            get {
                if ((this._adapter == null)) {
                    this.InitAdapter();
                }
                return this._adapter;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal global::System.Data.SQLite.SQLiteConnection Connection {
            get {
                if ((this._connection == null)) {
                    this.InitConnection();
                }
                return this._connection;
            }
            set {
                this._connection = value;
                if ((this.Adapter.InsertCommand != null)) {
                    this.Adapter.InsertCommand.Connection = value;
                }
                if ((this.Adapter.DeleteCommand != null)) {
                    this.Adapter.DeleteCommand.Connection = value;
                }
                if ((this.Adapter.UpdateCommand != null)) {
                    this.Adapter.UpdateCommand.Connection = value;
                }
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1)) {
                    if ((this.CommandCollection[i] != null)) {
                        ((global::System.Data.SQLite.SQLiteCommand)(this.CommandCollection[i])).Connection = value;
                    }
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected global::System.Data.SQLite.SQLiteCommand[] CommandCollection {
            get {
                if ((this._commandCollection == null)) {
                    this.InitCommandCollection();
                }
                return this._commandCollection;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ClearBeforeFill {
            get {
                return this._clearBeforeFill;
            }
            set {
                this._clearBeforeFill = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitAdapter() {
            this._adapter = new global::System.Data.SQLite.SQLiteDataAdapter();
            global::System.Data.Common.DataTableMapping tableMapping = new global::System.Data.Common.DataTableMapping();
            tableMapping.SourceTable = "Table";
            tableMapping.DataSetTable = "SessionInteractions";
            tableMapping.ColumnMappings.Add("InteractionID", "InteractionID");
            tableMapping.ColumnMappings.Add("InteractionUID", "InteractionUID");
            tableMapping.ColumnMappings.Add("SessionResultID", "SessionResultID");
            tableMapping.ColumnMappings.Add("Interaction", "Interaction");
            tableMapping.ColumnMappings.Add("CorrectResponse", "CorrectResponse");
            tableMapping.ColumnMappings.Add("UserResponse", "UserResponse");
            tableMapping.ColumnMappings.Add("InteractionTime", "InteractionTime");
            tableMapping.ColumnMappings.Add("InteractionState", "InteractionState");
            tableMapping.ColumnMappings.Add("CreatedDate", "CreatedDate");
            this._adapter.TableMappings.Add(tableMapping);
            this._adapter.DeleteCommand = new global::System.Data.SQLite.SQLiteCommand();
            this._adapter.DeleteCommand.Connection = this.Connection;
            this._adapter.DeleteCommand.CommandText = "DELETE FROM [SessionInteractions] WHERE (([InteractionID] = @Original_Interactio" +
                "nID) AND ((@IsNull_InteractionUID = 1 AND [InteractionUID] IS NULL) OR ([Intera" +
                "ctionUID] = @Original_InteractionUID)) AND ([SessionResultID] = @Original_Sessio" +
                "nResultID) AND ((@IsNull_Interaction = 1 AND [Interaction] IS NULL) OR ([Intera" +
                "ction] = @Original_Interaction)) AND ((@IsNull_CorrectResponse = 1 AND [CorrectR" +
                "esponse] IS NULL) OR ([CorrectResponse] = @Original_CorrectResponse)) AND ((@IsN" +
                "ull_UserResponse = 1 AND [UserResponse] IS NULL) OR ([UserResponse] = @Original_" +
                "UserResponse)) AND ((@IsNull_InteractionTime = 1 AND [InteractionTime] IS NULL) " +
                "OR ([InteractionTime] = @Original_InteractionTime)) AND ((@IsNull_InteractionSta" +
                "te = 1 AND [InteractionState] IS NULL) OR ([InteractionState] = @Original_Intera" +
                "ctionState)) AND ([CreatedDate] = @Original_CreatedDate))";
            this._adapter.DeleteCommand.CommandType = global::System.Data.CommandType.Text;
            global::System.Data.SQLite.SQLiteParameter sqliteParameter1 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter1.ParameterName = "@Original_InteractionID";
            sqliteParameter1.DbType = global::System.Data.DbType.Int64;
            sqliteParameter1.DbType = global::System.Data.DbType.Int64;
            sqliteParameter1.SourceColumn = "InteractionID";
            sqliteParameter1.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter1);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter2 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter2.ParameterName = "@IsNull_InteractionUID";
            sqliteParameter2.DbType = global::System.Data.DbType.Int32;
            sqliteParameter2.DbType = global::System.Data.DbType.Int32;
            sqliteParameter2.SourceColumn = "InteractionUID";
            sqliteParameter2.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter2.SourceColumnNullMapping = true;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter2);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter3 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter3.ParameterName = "@Original_InteractionUID";
            sqliteParameter3.DbType = global::System.Data.DbType.String;
            sqliteParameter3.SourceColumn = "InteractionUID";
            sqliteParameter3.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter3);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter4 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter4.ParameterName = "@Original_SessionResultID";
            sqliteParameter4.DbType = global::System.Data.DbType.Int64;
            sqliteParameter4.DbType = global::System.Data.DbType.Int64;
            sqliteParameter4.SourceColumn = "SessionResultID";
            sqliteParameter4.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter4);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter5 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter5.ParameterName = "@IsNull_Interaction";
            sqliteParameter5.DbType = global::System.Data.DbType.Int32;
            sqliteParameter5.DbType = global::System.Data.DbType.Int32;
            sqliteParameter5.SourceColumn = "Interaction";
            sqliteParameter5.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter5.SourceColumnNullMapping = true;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter5);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter6 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter6.ParameterName = "@Original_Interaction";
            sqliteParameter6.DbType = global::System.Data.DbType.String;
            sqliteParameter6.SourceColumn = "Interaction";
            sqliteParameter6.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter6);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter7 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter7.ParameterName = "@IsNull_CorrectResponse";
            sqliteParameter7.DbType = global::System.Data.DbType.Int32;
            sqliteParameter7.DbType = global::System.Data.DbType.Int32;
            sqliteParameter7.SourceColumn = "CorrectResponse";
            sqliteParameter7.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter7.SourceColumnNullMapping = true;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter7);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter8 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter8.ParameterName = "@Original_CorrectResponse";
            sqliteParameter8.DbType = global::System.Data.DbType.String;
            sqliteParameter8.SourceColumn = "CorrectResponse";
            sqliteParameter8.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter8);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter9 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter9.ParameterName = "@IsNull_UserResponse";
            sqliteParameter9.DbType = global::System.Data.DbType.Int32;
            sqliteParameter9.DbType = global::System.Data.DbType.Int32;
            sqliteParameter9.SourceColumn = "UserResponse";
            sqliteParameter9.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter9.SourceColumnNullMapping = true;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter9);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter10 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter10.ParameterName = "@Original_UserResponse";
            sqliteParameter10.DbType = global::System.Data.DbType.String;
            sqliteParameter10.SourceColumn = "UserResponse";
            sqliteParameter10.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter10);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter11 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter11.ParameterName = "@IsNull_InteractionTime";
            sqliteParameter11.DbType = global::System.Data.DbType.Int32;
            sqliteParameter11.DbType = global::System.Data.DbType.Int32;
            sqliteParameter11.SourceColumn = "InteractionTime";
            sqliteParameter11.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter11.SourceColumnNullMapping = true;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter11);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter12 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter12.ParameterName = "@Original_InteractionTime";
            sqliteParameter12.DbType = global::System.Data.DbType.String;
            sqliteParameter12.SourceColumn = "InteractionTime";
            sqliteParameter12.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter12);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter13 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter13.ParameterName = "@IsNull_InteractionState";
            sqliteParameter13.DbType = global::System.Data.DbType.Int32;
            sqliteParameter13.DbType = global::System.Data.DbType.Int32;
            sqliteParameter13.SourceColumn = "InteractionState";
            sqliteParameter13.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter13.SourceColumnNullMapping = true;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter13);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter14 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter14.ParameterName = "@Original_InteractionState";
            sqliteParameter14.DbType = global::System.Data.DbType.Int64;
            sqliteParameter14.DbType = global::System.Data.DbType.Int64;
            sqliteParameter14.SourceColumn = "InteractionState";
            sqliteParameter14.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter14);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter15 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter15.ParameterName = "@Original_CreatedDate";
            sqliteParameter15.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter15.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter15.SourceColumn = "CreatedDate";
            sqliteParameter15.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.DeleteCommand.Parameters.Add(sqliteParameter15);
            this._adapter.InsertCommand = new global::System.Data.SQLite.SQLiteCommand();
            this._adapter.InsertCommand.Connection = this.Connection;
            this._adapter.InsertCommand.CommandText = "INSERT INTO [SessionInteractions] ([InteractionUID], [SessionResultID], [Interact" +
                "ion], [CorrectResponse], [UserResponse], [InteractionTime], [InteractionState], [" +
                "CreatedDate]) VALUES (@InteractionUID, @SessionResultID, @Interaction, @CorrectR" +
                "esponse, @UserResponse, @InteractionTime, @InteractionState, @CreatedDate)";
            this._adapter.InsertCommand.CommandType = global::System.Data.CommandType.Text;
            global::System.Data.SQLite.SQLiteParameter sqliteParameter16 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter16.ParameterName = "@InteractionUID";
            sqliteParameter16.DbType = global::System.Data.DbType.String;
            sqliteParameter16.SourceColumn = "InteractionUID";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter16);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter17 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter17.ParameterName = "@SessionResultID";
            sqliteParameter17.DbType = global::System.Data.DbType.Int64;
            sqliteParameter17.DbType = global::System.Data.DbType.Int64;
            sqliteParameter17.SourceColumn = "SessionResultID";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter17);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter18 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter18.ParameterName = "@Interaction";
            sqliteParameter18.DbType = global::System.Data.DbType.String;
            sqliteParameter18.SourceColumn = "Interaction";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter18);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter19 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter19.ParameterName = "@CorrectResponse";
            sqliteParameter19.DbType = global::System.Data.DbType.String;
            sqliteParameter19.SourceColumn = "CorrectResponse";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter19);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter20 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter20.ParameterName = "@UserResponse";
            sqliteParameter20.DbType = global::System.Data.DbType.String;
            sqliteParameter20.SourceColumn = "UserResponse";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter20);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter21 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter21.ParameterName = "@InteractionTime";
            sqliteParameter21.DbType = global::System.Data.DbType.String;
            sqliteParameter21.SourceColumn = "InteractionTime";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter21);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter22 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter22.ParameterName = "@InteractionState";
            sqliteParameter22.DbType = global::System.Data.DbType.Int64;
            sqliteParameter22.DbType = global::System.Data.DbType.Int64;
            sqliteParameter22.SourceColumn = "InteractionState";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter22);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter23 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter23.ParameterName = "@CreatedDate";
            sqliteParameter23.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter23.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter23.SourceColumn = "CreatedDate";
            this._adapter.InsertCommand.Parameters.Add(sqliteParameter23);
            this._adapter.UpdateCommand = new global::System.Data.SQLite.SQLiteCommand();
            this._adapter.UpdateCommand.Connection = this.Connection;
            this._adapter.UpdateCommand.CommandText = @"UPDATE [SessionInteractions] SET [InteractionUID] = @InteractionUID, [SessionResultID] = @SessionResultID, [Interaction] = @Interaction, [CorrectResponse] = @CorrectResponse, [UserResponse] = @UserResponse, [InteractionTime] = @InteractionTime, [InteractionState] = @InteractionState, [CreatedDate] = @CreatedDate WHERE (([InteractionID] = @Original_InteractionID) AND ((@IsNull_InteractionUID = 1 AND [InteractionUID] IS NULL) OR ([InteractionUID] = @Original_InteractionUID)) AND ([SessionResultID] = @Original_SessionResultID) AND ((@IsNull_Interaction = 1 AND [Interaction] IS NULL) OR ([Interaction] = @Original_Interaction)) AND ((@IsNull_CorrectResponse = 1 AND [CorrectResponse] IS NULL) OR ([CorrectResponse] = @Original_CorrectResponse)) AND ((@IsNull_UserResponse = 1 AND [UserResponse] IS NULL) OR ([UserResponse] = @Original_UserResponse)) AND ((@IsNull_InteractionTime = 1 AND [InteractionTime] IS NULL) OR ([InteractionTime] = @Original_InteractionTime)) AND ((@IsNull_InteractionState = 1 AND [InteractionState] IS NULL) OR ([InteractionState] = @Original_InteractionState)) AND ([CreatedDate] = @Original_CreatedDate))";
            this._adapter.UpdateCommand.CommandType = global::System.Data.CommandType.Text;
            global::System.Data.SQLite.SQLiteParameter sqliteParameter24 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter24.ParameterName = "@InteractionUID";
            sqliteParameter24.DbType = global::System.Data.DbType.String;
            sqliteParameter24.SourceColumn = "InteractionUID";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter24);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter25 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter25.ParameterName = "@SessionResultID";
            sqliteParameter25.DbType = global::System.Data.DbType.Int64;
            sqliteParameter25.DbType = global::System.Data.DbType.Int64;
            sqliteParameter25.SourceColumn = "SessionResultID";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter25);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter26 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter26.ParameterName = "@Interaction";
            sqliteParameter26.DbType = global::System.Data.DbType.String;
            sqliteParameter26.SourceColumn = "Interaction";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter26);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter27 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter27.ParameterName = "@CorrectResponse";
            sqliteParameter27.DbType = global::System.Data.DbType.String;
            sqliteParameter27.SourceColumn = "CorrectResponse";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter27);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter28 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter28.ParameterName = "@UserResponse";
            sqliteParameter28.DbType = global::System.Data.DbType.String;
            sqliteParameter28.SourceColumn = "UserResponse";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter28);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter29 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter29.ParameterName = "@InteractionTime";
            sqliteParameter29.DbType = global::System.Data.DbType.String;
            sqliteParameter29.SourceColumn = "InteractionTime";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter29);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter30 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter30.ParameterName = "@InteractionState";
            sqliteParameter30.DbType = global::System.Data.DbType.Int64;
            sqliteParameter30.DbType = global::System.Data.DbType.Int64;
            sqliteParameter30.SourceColumn = "InteractionState";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter30);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter31 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter31.ParameterName = "@CreatedDate";
            sqliteParameter31.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter31.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter31.SourceColumn = "CreatedDate";
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter31);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter32 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter32.ParameterName = "@Original_InteractionID";
            sqliteParameter32.DbType = global::System.Data.DbType.Int64;
            sqliteParameter32.DbType = global::System.Data.DbType.Int64;
            sqliteParameter32.SourceColumn = "InteractionID";
            sqliteParameter32.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter32);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter33 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter33.ParameterName = "@IsNull_InteractionUID";
            sqliteParameter33.DbType = global::System.Data.DbType.Int32;
            sqliteParameter33.DbType = global::System.Data.DbType.Int32;
            sqliteParameter33.SourceColumn = "InteractionUID";
            sqliteParameter33.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter33.SourceColumnNullMapping = true;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter33);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter34 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter34.ParameterName = "@Original_InteractionUID";
            sqliteParameter34.DbType = global::System.Data.DbType.String;
            sqliteParameter34.SourceColumn = "InteractionUID";
            sqliteParameter34.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter34);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter35 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter35.ParameterName = "@Original_SessionResultID";
            sqliteParameter35.DbType = global::System.Data.DbType.Int64;
            sqliteParameter35.DbType = global::System.Data.DbType.Int64;
            sqliteParameter35.SourceColumn = "SessionResultID";
            sqliteParameter35.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter35);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter36 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter36.ParameterName = "@IsNull_Interaction";
            sqliteParameter36.DbType = global::System.Data.DbType.Int32;
            sqliteParameter36.DbType = global::System.Data.DbType.Int32;
            sqliteParameter36.SourceColumn = "Interaction";
            sqliteParameter36.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter36.SourceColumnNullMapping = true;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter36);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter37 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter37.ParameterName = "@Original_Interaction";
            sqliteParameter37.DbType = global::System.Data.DbType.String;
            sqliteParameter37.SourceColumn = "Interaction";
            sqliteParameter37.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter37);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter38 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter38.ParameterName = "@IsNull_CorrectResponse";
            sqliteParameter38.DbType = global::System.Data.DbType.Int32;
            sqliteParameter38.DbType = global::System.Data.DbType.Int32;
            sqliteParameter38.SourceColumn = "CorrectResponse";
            sqliteParameter38.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter38.SourceColumnNullMapping = true;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter38);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter39 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter39.ParameterName = "@Original_CorrectResponse";
            sqliteParameter39.DbType = global::System.Data.DbType.String;
            sqliteParameter39.SourceColumn = "CorrectResponse";
            sqliteParameter39.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter39);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter40 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter40.ParameterName = "@IsNull_UserResponse";
            sqliteParameter40.DbType = global::System.Data.DbType.Int32;
            sqliteParameter40.DbType = global::System.Data.DbType.Int32;
            sqliteParameter40.SourceColumn = "UserResponse";
            sqliteParameter40.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter40.SourceColumnNullMapping = true;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter40);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter41 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter41.ParameterName = "@Original_UserResponse";
            sqliteParameter41.DbType = global::System.Data.DbType.String;
            sqliteParameter41.SourceColumn = "UserResponse";
            sqliteParameter41.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter41);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter42 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter42.ParameterName = "@IsNull_InteractionTime";
            sqliteParameter42.DbType = global::System.Data.DbType.Int32;
            sqliteParameter42.DbType = global::System.Data.DbType.Int32;
            sqliteParameter42.SourceColumn = "InteractionTime";
            sqliteParameter42.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter42.SourceColumnNullMapping = true;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter42);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter43 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter43.ParameterName = "@Original_InteractionTime";
            sqliteParameter43.DbType = global::System.Data.DbType.String;
            sqliteParameter43.SourceColumn = "InteractionTime";
            sqliteParameter43.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter43);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter44 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter44.ParameterName = "@IsNull_InteractionState";
            sqliteParameter44.DbType = global::System.Data.DbType.Int32;
            sqliteParameter44.DbType = global::System.Data.DbType.Int32;
            sqliteParameter44.SourceColumn = "InteractionState";
            sqliteParameter44.SourceVersion = global::System.Data.DataRowVersion.Original;
            sqliteParameter44.SourceColumnNullMapping = true;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter44);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter45 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter45.ParameterName = "@Original_InteractionState";
            sqliteParameter45.DbType = global::System.Data.DbType.Int64;
            sqliteParameter45.DbType = global::System.Data.DbType.Int64;
            sqliteParameter45.SourceColumn = "InteractionState";
            sqliteParameter45.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter45);
            global::System.Data.SQLite.SQLiteParameter sqliteParameter46 = new global::System.Data.SQLite.SQLiteParameter();
            sqliteParameter46.ParameterName = "@Original_CreatedDate";
            sqliteParameter46.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter46.DbType = global::System.Data.DbType.DateTime;
            sqliteParameter46.SourceColumn = "CreatedDate";
            sqliteParameter46.SourceVersion = global::System.Data.DataRowVersion.Original;
            this._adapter.UpdateCommand.Parameters.Add(sqliteParameter46);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection() {
            this._connection = new global::System.Data.SQLite.SQLiteConnection();
            this._connection.ConnectionString = global::Galtalio.Desktop.Data.Properties.Settings.Default.SqliteTrainingSite;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection() {
            this._commandCollection = new global::System.Data.SQLite.SQLiteCommand[1];
            this._commandCollection[0] = new global::System.Data.SQLite.SQLiteCommand();
            this._commandCollection[0].Connection = this.Connection;
            this._commandCollection[0].CommandText = "SELECT [InteractionID], [InteractionUID], [SessionResultID], [Interaction], [Cor" +
                "rectResponse], [UserResponse], [InteractionTime], [InteractionState], [CreatedDa" +
                "te] FROM [SessionInteractions]";
            this._commandCollection[0].CommandType = global::System.Data.CommandType.Text;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsSession.SessionInteractionsDataTable dataTable) {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((this.ClearBeforeFill == true)) {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select, true)]
        public virtual dsSession.SessionInteractionsDataTable GetData() {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            dsSession.SessionInteractionsDataTable dataTable = new dsSession.SessionInteractionsDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        public virtual int Update(dsSession.SessionInteractionsDataTable dataTable) {
            return this.Adapter.Update(dataTable);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        public virtual int Update(dsSession dataSet) {
            return this.Adapter.Update(dataSet, "SessionInteractions");
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        public virtual int Update(global::System.Data.DataRow dataRow) {
            return this.Adapter.Update(new global::System.Data.DataRow[] {
                        dataRow});
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        public virtual int Update(global::System.Data.DataRow[] dataRows) {
            return this.Adapter.Update(dataRows);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Delete, true)]
        public virtual int Delete(long Original_InteractionID, string Original_InteractionUID, long Original_SessionResultID, string Original_Interaction, string Original_CorrectResponse, string Original_UserResponse, string Original_InteractionTime, System.Nullable<long> Original_InteractionState, System.DateTime Original_CreatedDate) {
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[0])).Value = ((long)(Original_InteractionID));
            if ((Original_InteractionUID == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[1])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[2])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[1])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[2])).Value = ((string)(Original_InteractionUID));
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[3])).Value = ((long)(Original_SessionResultID));
            if ((Original_Interaction == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[4])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[5])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[4])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[5])).Value = ((string)(Original_Interaction));
            }
            if ((Original_CorrectResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[6])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[7])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[6])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[7])).Value = ((string)(Original_CorrectResponse));
            }
            if ((Original_UserResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[8])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[9])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[8])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[9])).Value = ((string)(Original_UserResponse));
            }
            if ((Original_InteractionTime == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[10])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[11])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[10])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[11])).Value = ((string)(Original_InteractionTime));
            }
            if ((Original_InteractionState.HasValue == true)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[12])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[13])).Value = ((long)(Original_InteractionState.Value));
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[12])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[13])).Value = global::System.DBNull.Value;
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.DeleteCommand.Parameters[14])).Value = ((System.DateTime)(Original_CreatedDate));
            global::System.Data.ConnectionState previousConnectionState = this.Adapter.DeleteCommand.Connection.State;
            if (((this.Adapter.DeleteCommand.Connection.State & global::System.Data.ConnectionState.Open) 
                        != global::System.Data.ConnectionState.Open)) {
                this.Adapter.DeleteCommand.Connection.Open();
            }
            try {
                int returnValue = this.Adapter.DeleteCommand.ExecuteNonQuery();
                return returnValue;
            }
            finally {
                if ((previousConnectionState == global::System.Data.ConnectionState.Closed)) {
                    this.Adapter.DeleteCommand.Connection.Close();
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Insert, true)]
        public virtual int Insert(string InteractionUID, long SessionResultID, string Interaction, string CorrectResponse, string UserResponse, string InteractionTime, System.Nullable<long> InteractionState, System.DateTime CreatedDate) {
            if ((InteractionUID == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[0])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[0])).Value = ((string)(InteractionUID));
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[1])).Value = ((long)(SessionResultID));
            if ((Interaction == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[2])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[2])).Value = ((string)(Interaction));
            }
            if ((CorrectResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[3])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[3])).Value = ((string)(CorrectResponse));
            }
            if ((UserResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[4])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[4])).Value = ((string)(UserResponse));
            }
            if ((InteractionTime == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[5])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[5])).Value = ((string)(InteractionTime));
            }
            if ((InteractionState.HasValue == true)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[6])).Value = ((long)(InteractionState.Value));
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[6])).Value = global::System.DBNull.Value;
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.InsertCommand.Parameters[7])).Value = ((System.DateTime)(CreatedDate));
            global::System.Data.ConnectionState previousConnectionState = this.Adapter.InsertCommand.Connection.State;
            if (((this.Adapter.InsertCommand.Connection.State & global::System.Data.ConnectionState.Open) 
                        != global::System.Data.ConnectionState.Open)) {
                this.Adapter.InsertCommand.Connection.Open();
            }
            try {
                int returnValue = this.Adapter.InsertCommand.ExecuteNonQuery();
                return returnValue;
            }
            finally {
                if ((previousConnectionState == global::System.Data.ConnectionState.Closed)) {
                    this.Adapter.InsertCommand.Connection.Close();
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Update, true)]
        public virtual int Update(string InteractionUID, long SessionResultID, string Interaction, string CorrectResponse, string UserResponse, string InteractionTime, System.Nullable<long> InteractionState, System.DateTime CreatedDate, long Original_InteractionID, string Original_InteractionUID, long Original_SessionResultID, string Original_Interaction, string Original_CorrectResponse, string Original_UserResponse, string Original_InteractionTime, System.Nullable<long> Original_InteractionState, System.DateTime Original_CreatedDate) {
            if ((InteractionUID == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[0])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[0])).Value = ((string)(InteractionUID));
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[1])).Value = ((long)(SessionResultID));
            if ((Interaction == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[2])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[2])).Value = ((string)(Interaction));
            }
            if ((CorrectResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[3])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[3])).Value = ((string)(CorrectResponse));
            }
            if ((UserResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[4])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[4])).Value = ((string)(UserResponse));
            }
            if ((InteractionTime == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[5])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[5])).Value = ((string)(InteractionTime));
            }
            if ((InteractionState.HasValue == true)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[6])).Value = ((long)(InteractionState.Value));
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[6])).Value = global::System.DBNull.Value;
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[7])).Value = ((System.DateTime)(CreatedDate));
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[8])).Value = ((long)(Original_InteractionID));
            if ((Original_InteractionUID == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[9])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[10])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[9])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[10])).Value = ((string)(Original_InteractionUID));
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[11])).Value = ((long)(Original_SessionResultID));
            if ((Original_Interaction == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[12])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[13])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[12])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[13])).Value = ((string)(Original_Interaction));
            }
            if ((Original_CorrectResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[14])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[15])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[14])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[15])).Value = ((string)(Original_CorrectResponse));
            }
            if ((Original_UserResponse == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[16])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[17])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[16])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[17])).Value = ((string)(Original_UserResponse));
            }
            if ((Original_InteractionTime == null)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[18])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[19])).Value = global::System.DBNull.Value;
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[18])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[19])).Value = ((string)(Original_InteractionTime));
            }
            if ((Original_InteractionState.HasValue == true)) {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[20])).Value = ((object)(0));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[21])).Value = ((long)(Original_InteractionState.Value));
            }
            else {
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[20])).Value = ((object)(1));
                ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[21])).Value = global::System.DBNull.Value;
            }
            ((global::System.Data.SQLite.SQLiteParameter)(this.Adapter.UpdateCommand.Parameters[22])).Value = ((System.DateTime)(Original_CreatedDate));
            global::System.Data.ConnectionState previousConnectionState = this.Adapter.UpdateCommand.Connection.State;
            if (((this.Adapter.UpdateCommand.Connection.State & global::System.Data.ConnectionState.Open) 
                        != global::System.Data.ConnectionState.Open)) {
                this.Adapter.UpdateCommand.Connection.Open();
            }
            try {
                int returnValue = this.Adapter.UpdateCommand.ExecuteNonQuery();
                return returnValue;
            }
            finally {
                if ((previousConnectionState == global::System.Data.ConnectionState.Closed)) {
                    this.Adapter.UpdateCommand.Connection.Close();
                }
            }
        }
    }
}
