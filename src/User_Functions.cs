/*
 * Reaches the user through the active document's editor: TrySelectEntities prompts with the given
 * message and hands back the picked ids, returning false with ids left null for any status but OK,
 * and WriteLine prints a message on a line of its own.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace User_Functions
{
    public static class User_Handler
    {
        public static bool TrySelectEntities(string message, out ObjectId[] ids)
        {
            ids = null;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Ask the User to Select
            PromptSelectionOptions options = new PromptSelectionOptions();
            options.MessageForAdding = message;
            PromptSelectionResult result = ed.GetSelection(options);
            if (result.Status != PromptStatus.OK) return false;
            ids = result.Value.GetObjectIds();
            return true;
        }

        public static void WriteLine(string message)
        {
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + message + "\n");
        }
    }
}
