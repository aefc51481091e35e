/*
 * Builds a one-entry QA settings list whose item, when run, inserts twenty new soft-token rows
 * through the database service. Each row gets a fresh GUID as ID and position 0. ItemCommand only
 * forwards to the chosen item's own Command with a null parameter, so each tap adds another twenty
 * rows.
 */
using Pridavex.Core.Entity.DB;

namespace Pridavex.Core.ViewModels;

using Pridavex.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;

public class QASettingsViewModel : BaseViewModel
{
    private List<QASettingsItemViewModel> source;
    private ICommand itemCommand;

    public QASettingsViewModel(ISoftTokenDbService stDbService)
    {
        DisplayTitle = "QA Settings";

        Source = new List<QASettingsItemViewModel>
        {
            new QASettingsItemViewModel { Title = "Generate tokens", Command = new MvxCommand(() =>
            {
                for (int i = 0; i < 20; i++)
                {
                    stDbService.Insert(new SoftToken()
                    {
                        ID = Guid.NewGuid().ToString(),
                        position = 0
                    });
                }
            })}
        };
    }

    public List<QASettingsItemViewModel> Source
    {
        get => source;
        set => SetProperty(ref source, value);
    }

    public ICommand ItemCommand
    {
        get
        {
            // Created on first read and reused afterwards.
            return itemCommand ??= new MvxCommand<QASettingsItemViewModel>(item =>
            {
                item.Command.Execute(null);
            });
        }
    }
}
