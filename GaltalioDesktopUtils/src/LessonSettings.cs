/*
 * Groups the user, module, activity and curriculum IDs, the lesson URL and the module names for
 * one lesson.
 */
namespace Galtalio.Desktop.Utils
{
    public struct LessonSettings
    {
        public int UserID;
        public int ModuleID;
        public int ActivityID;
        public int CurriculumID;
        public string LessonURL;
        public string ModuleName;
        public string ModuleUID;
    }

    
}
