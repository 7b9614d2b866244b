/*
 * Looks up user texts by number in one dictionary and formats them with the current UI culture.
 * The ID enum names some of those numbers, and both TEXT overloads end in the same int lookup, so
 * a text can be reached by name or by bare number.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Renraro.Localization
{
    /// <summary>
    /// The texts shown to users, by id (English)
    /// </summary>
    public static class LOC
    {
        public enum ID
        {
            /// <summary>
            /// The members after this one count on from 1000, so
            /// CONTROLLERS1_VALUE_MAY_NOT_BE_NULL_OR_EMPTY is 1001 and
            /// _56_Requires_Role_ManageAiIntegration is 1012; inserting a member shifts every later
            /// number.
            /// </summary>
            ARGUMENTNOTDEFINED = 1000,
            CONTROLLERS1_VALUE_MAY_NOT_BE_NULL_OR_EMPTY,
            CUSTOMIZEDVIEWS_NAMEDQUERYCANNOTSAVE,
            CUSTOMIZEDVIEW_EMPTYVALUESINGLE,
            GenerationRuleValidationIsMandatoryExceptionMessage,
            L_CANNOT_DELETE_FILE,
            L_CANNOT_PROCESS_FILE,
            L_IMPORT_EXCEL_FILE_NOT_FOUND,
            L_IMPORT_NOT_EXCEL_FILE,
            L_IMPORT_NOT_ZIP_FILE,
            POA1516,
            POA1517,
            _56_Requires_Role_ManageAiIntegration,
        }

        /// <summary>
        /// The entries below 1000 have no ID member and can only be reached through TEXT(int).
        /// </summary>
        private static readonly Dictionary<int, string> texts = new Dictionary<int, string>
        {
            [65] = "The configuration could not be created.",
            [66] = "The configuration choice has no reference.",
            [67] = "A configuration node needs a reference.",
            [88] = "The id is not defined.",
            [90] = "The remote with id {0} was not found.",
            [(int)ID.ARGUMENTNOTDEFINED] = "The argument '{0}' is not defined.",
            [(int)ID.CONTROLLERS1_VALUE_MAY_NOT_BE_NULL_OR_EMPTY] = "The value of '{0}' may not be null or empty.",
            [(int)ID.CUSTOMIZEDVIEWS_NAMEDQUERYCANNOTSAVE] = "The view '{0}' cannot be saved.",
            [(int)ID.CUSTOMIZEDVIEW_EMPTYVALUESINGLE] = "The view with item id {0} has no value.",
            [(int)ID.GenerationRuleValidationIsMandatoryExceptionMessage] = "A value for {0} is mandatory.",
            [(int)ID.L_CANNOT_DELETE_FILE] = "The file cannot be deleted.",
            [(int)ID.L_CANNOT_PROCESS_FILE] = "The file cannot be processed.",
            [(int)ID.L_IMPORT_EXCEL_FILE_NOT_FOUND] = "The Excel file to import was not found.",
            [(int)ID.L_IMPORT_NOT_EXCEL_FILE] = "The file is not an Excel file.",
            [(int)ID.L_IMPORT_NOT_ZIP_FILE] = "The file is not a zip file.",
            [(int)ID.POA1516] = "The user was deleted",
            [(int)ID.POA1517] = "The organization was deleted",
            [(int)ID._56_Requires_Role_ManageAiIntegration] = "This requires the role Manage AI integration.",
        };

        public static string TEXT(ID id, params object[] args) => TEXT((int)id, args);

        /// <summary>
        /// An id with no entry throws KeyNotFoundException, and a placeholder such as {0} with no
        /// matching argument throws FormatException; for example, ARGUMENTNOTDEFINED with "x" gives
        /// "The argument 'x' is not defined.", while POA1516 needs no arguments.
        /// </summary>
        public static string TEXT(int id, params object[] args) => string.Format(CultureInfo.CurrentUICulture, texts[id], args);
    }
}
