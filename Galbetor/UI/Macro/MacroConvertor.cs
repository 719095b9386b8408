/*
 * Converts a macro's steps between editor view-model items and database action objects, in both
 * directions, keeping list order. ConvertToDatebase maps each item by its runtime type and press
 * or release status to one keyboard, mouse, interval or wheel action. Items of other types, and
 * key or mouse items whose status is neither press nor release, produce nothing.
 * ConvertToUIMacroData reverses this, giving each rebuilt row the delete, insert and move commands
 * of the supplied list view model. Interval rows are the exception and receive none of these
 * commands. Action types it does not recognise are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using Galbetor.UI.Macro.Actions;
using System.Windows.Controls;
using ReactiveUI;
using Galbetor.Database.Macro.Interface;
using Galbetor.Database.Macro;

namespace Galbetor.UI.Macro
{
    public static class MacroConvertor
    {
        /// <summary>
        /// Each input item yields at most one action, so the result can be shorter than the input.
        /// An empty sequence gives an empty list. For example, press A, interval, release A becomes
        /// three actions in the same order.
        /// </summary>
        public static IList<IMacroAction> ConvertToDatebase(IEnumerable<MacroItemBaseViewModel> MacroViewModel)
        {
            List<IMacroAction> result = new List<IMacroAction>();
            foreach (var item in MacroViewModel)
            {
                // Status is compared against both enum values explicitly, so any third value falls
                // through and the item is dropped.
                if (item is MacroKeyItemViewModel macroKeyItem) 
                {
                    if(macroKeyItem.KeyStatus == MacroKeyItemViewModel.KeyStatusEnum.Status_Press)
                        result.Add(new MacroPressKeyboardAction()
                        {
                            Scancode = macroKeyItem.Scancode
                        });
                    else if (macroKeyItem.KeyStatus == MacroKeyItemViewModel.KeyStatusEnum.Status_Release)
                        result.Add(new MacroReleaseKeyboardAction()
                        {
                            Scancode = macroKeyItem.Scancode
                        });
                }
                else if(item is MacroIntervalItemViewModel intervalItem)
                {
                    // The interval value is copied unchanged, with no unit conversion here.
                    result.Add(new MacroIntervalAction()
                    {
                        Interval = intervalItem.Interval
                    });
                }
                else if(item is MacroMouseItemViewModel macroMouseItem)
                {
                    // Mouse items follow the same press or release split as keyboard items, with
                    // the button code stored in Scancode.
                    if(macroMouseItem.KeyStatus == MacroMouseItemViewModel.MouseStatusEnum.Status_Press)
                        result.Add(new MacroPressMouseButtonAction()
                        {
                            Scancode = macroMouseItem.Scancode
                        });
                    else if (macroMouseItem.KeyStatus == MacroMouseItemViewModel.MouseStatusEnum.Status_Release)
                        result.Add(new MacroReleaseMouseButtonAction()
                        {
                            Scancode = macroMouseItem.Scancode
                        });
                }
                else if(item is MacroMouseRollerItemViewModel macroMouseRollerItem)
                {
                    // Wheel items always produce exactly one action: IsUp true gives wheel-up, and
                    // anything else gives wheel-down.
                    if (macroMouseRollerItem.IsUp)
                        result.Add(new MacroMouseWheelUpAction());
                    else
                        result.Add(new MacroMouseWheelDownAction());
                }
            }
            return result;
        }

        /// <summary>
        /// Despite its name, the MacroViewModel parameter holds database actions here. vm only
        /// supplies the command instances shared by the rebuilt rows.
        /// </summary>
        public static IList<MacroItemBaseViewModel> ConvertToUIMacroData(IEnumerable<IMacroAction> MacroViewModel, MacroListBoxViewModel vm)
        {
            List<MacroItemBaseViewModel> result = new List<MacroItemBaseViewModel>();
            foreach (var item in MacroViewModel)
            {
                if (item is MacroPressKeyboardAction macroKeyItem)
                {
                    // Every rebuilt row receives the same command objects from vm. Delete, insert
                    // and move on a row are therefore handled by that list view model and not by
                    // the row itself.
                    result.Add(
                        new MacroKeyItemViewModel(
                            MacroKeyItemViewModel.KeyStatusEnum.Status_Press, macroKeyItem.Scancode, false){
                             CommandDelete = vm.CommandDelete,
                             CommandInsertMacro = vm.CommandInsertMacro,
                             CommandMoveDown = vm.CommandMoveDown,
                             CommandMoveUp = vm.CommandMoveUp
                        }
                    );
                    }
                else if (item is MacroReleaseKeyboardAction macroKeyReleaseItem)
                {
                    result.Add(
                        new MacroKeyItemViewModel(
                            MacroKeyItemViewModel.KeyStatusEnum.Status_Release, macroKeyReleaseItem.Scancode, false){
                            CommandDelete = vm.CommandDelete,
                            CommandInsertMacro = vm.CommandInsertMacro,
                            CommandMoveDown = vm.CommandMoveDown,
                            CommandMoveUp = vm.CommandMoveUp
                        }
                    );
                }
                else if (item is MacroIntervalAction intervalItem)
                {
                    // Interval rows are built from the interval alone, and no commands from vm are
                    // attached to them.
                    result.Add(
                        new MacroIntervalItemViewModel(intervalItem.Interval)
                        );
                }
                else if (item is MacroPressMouseButtonAction macroMouseItem)
                {
                    result.Add(
                        new MacroMouseItemViewModel(
                            MacroMouseItemViewModel.MouseStatusEnum.Status_Press, macroMouseItem.Scancode, false){
                            CommandDelete = vm.CommandDelete,
                            CommandInsertMacro = vm.CommandInsertMacro,
                            CommandMoveDown = vm.CommandMoveDown,
                            CommandMoveUp = vm.CommandMoveUp
                        }
                    );
                }
                else if (item is MacroReleaseMouseButtonAction macroMouseReleaseItem)
                {
                    result.Add(
                        new MacroMouseItemViewModel(
                            MacroMouseItemViewModel.MouseStatusEnum.Status_Release, macroMouseReleaseItem.Scancode, false){
                            CommandDelete = vm.CommandDelete,
                            CommandInsertMacro = vm.CommandInsertMacro,
                            CommandMoveDown = vm.CommandMoveDown,
                            CommandMoveUp = vm.CommandMoveUp
                        }
                    );
                }
                else if (item is MacroMouseWheelUpAction)
                {
                    // The true argument pairs with the wheel-up action. ConvertToDatebase reads
                    // IsUp to pick the direction again, so the two methods must stay consistent
                    // for a round trip.
                    result.Add(
                        new MacroMouseRollerItemViewModel(true, false){
                            CommandDelete = vm.CommandDelete,
                            CommandInsertMacro = vm.CommandInsertMacro,
                            CommandMoveDown = vm.CommandMoveDown,
                            CommandMoveUp = vm.CommandMoveUp
                        }
                    );
                }
                else if (item is MacroMouseWheelDownAction)
                {
                    result.Add(
                        new MacroMouseRollerItemViewModel(false, false){
                            CommandDelete = vm.CommandDelete,
                            CommandInsertMacro = vm.CommandInsertMacro,
                            CommandMoveDown = vm.CommandMoveDown,
                            CommandMoveUp = vm.CommandMoveUp
                        }
                    );
                }
            }
            // Action types with no matching branch add nothing, so the UI list can be shorter than
            // the stored macro.
            return result;
        }
    }
}
