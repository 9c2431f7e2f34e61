/*
 * Declares the routed commands that the main window's menu and toolbar use, one shared static
 * instance per action. A RoutedUICommand holds no handler itself: Execute and CanExecute are
 * routed up the element tree from the command target until an element with a CommandBinding for
 * that instance answers. Because bindings match on the instance, every menu item, button and
 * binding must refer to these same fields.
 */
using System.Windows.Input;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// The main window's menu and toolbar commands.
    /// </summary>
    internal static class Commands
    {
        /// <summary>
        /// Text and Name are the same string for every command here, and a MenuItem bound to a
        /// command with no Header of its own shows that Text, so such an item reads as this
        /// identifier.
        /// </summary>
        public static readonly RoutedUICommand Import = new RoutedUICommand("Import", "Import", typeof(Commands));
        public static readonly RoutedUICommand Export = new RoutedUICommand("Export", "Export", typeof(Commands));
        public static readonly RoutedUICommand Print = new RoutedUICommand("Print", "Print", typeof(Commands));
        public static readonly RoutedUICommand Exit = new RoutedUICommand("Exit", "Exit", typeof(Commands));
        public static readonly RoutedUICommand NewRecord = new RoutedUICommand("NewRecord", "NewRecord", typeof(Commands));
        public static readonly RoutedUICommand DeleteRecord = new RoutedUICommand("DeleteRecord", "DeleteRecord", typeof(Commands));
        public static readonly RoutedUICommand CopyPreviousBudget = new RoutedUICommand("CopyPreviousBudget", "CopyPreviousBudget", typeof(Commands));
        /// <summary>
        /// None of these commands is created with input gestures, so a keyboard shortcut exists
        /// only where a KeyBinding or an added gesture supplies one.
        /// </summary>
        public static readonly RoutedUICommand MoveToPreviousMonth = new RoutedUICommand("MoveToPreviousMonth", "MoveToPreviousMonth", typeof(Commands));
        public static readonly RoutedUICommand MoveToNextMonth = new RoutedUICommand("MoveToNextMonth", "MoveToNextMonth", typeof(Commands));
        public static readonly RoutedUICommand SplitTransaction = new RoutedUICommand("SplitTransaction", "SplitTransaction", typeof(Commands));
        public static readonly RoutedUICommand UpdateQuotes = new RoutedUICommand("UpdateQuotes", "UpdateQuotes", typeof(Commands));
        public static readonly RoutedUICommand Options = new RoutedUICommand("Options", "Options", typeof(Commands));
        public static readonly RoutedUICommand CategoryRules = new RoutedUICommand("CategoryRules", "CategoryRules", typeof(Commands));
        public static readonly RoutedUICommand HelpTopics = new RoutedUICommand("HelpTopics", "HelpTopics", typeof(Commands));
        public static readonly RoutedUICommand NortetroOnTheWeb = new RoutedUICommand("NortetroOnTheWeb", "NortetroOnTheWeb", typeof(Commands));
        public static readonly RoutedUICommand OnlineTutorial = new RoutedUICommand("OnlineTutorial", "OnlineTutorial", typeof(Commands));
        public static readonly RoutedUICommand CheckForUpdates = new RoutedUICommand("CheckForUpdates", "CheckForUpdates", typeof(Commands));
        public static readonly RoutedUICommand Donate = new RoutedUICommand("Donate", "Donate", typeof(Commands));
        public static readonly RoutedUICommand About = new RoutedUICommand("About", "About", typeof(Commands));
    }
}
