/*
 * Shows export progress in a status bar. The constructor subscribes to three export events on the
 * shared event aggregator. Each handler ignores its bool payload, moves onto the UI dispatcher and
 * calls UpdateUploadingState with a fixed state. That method makes the bar visible, shows the
 * image and label for the state, and for every state other than in-progress hides the bar three
 * seconds later.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.Other;

/// <summary>
/// ExportStatusBar.xaml 的交互逻辑
/// </summary>
public partial class ExportStatusBar : UserControl
{
  public ExportStatusBar()
  {
    InitializeComponent();

    // Each instance subscribes when it is constructed.
    SubscribeEvent();
  }

  private void SubscribeEvent()
  {
    EventAggregatorRepository.GetInstance().eventAggregator
      .GetEvent<ExportingFileEvent>().Subscribe(ExportingFileEevent);
    EventAggregatorRepository.GetInstance().eventAggregator
      .GetEvent<ExportFileSuccessEvent>().Subscribe(ExportFileSuccessEvent);
    EventAggregatorRepository.GetInstance().eventAggregator
      .GetEvent<ExportFileErrorEvent>().Subscribe(ExportFileErrorEvent);

  }

  private void ExportingFileEevent(bool state)
  {
    // If Application.Current is null, the update is skipped. Invoke is synchronous, so the
    // publishing thread waits until the UI has been updated.
    Application.Current?.Dispatcher.Invoke(() =>
    {
      UpdateUploadingState( ExportState.ExportIng );
    });
  }

  private void ExportFileSuccessEvent(bool state)
  {
    Application.Current?.Dispatcher.Invoke(() =>
    {
      UpdateUploadingState( ExportState.ExportDone );
    });
  }

  private void ExportFileErrorEvent(bool state)
  {
    Application.Current?.Dispatcher.Invoke(() =>
    {
      UpdateUploadingState( ExportState.ExportError );
    });
  }

  public void UpdateUploadingState(ExportState exportState)
  {
    // The bar becomes visible first for every state, including states not listed below.
    Visibility = Visibility.Visible;
    if (exportState == ExportState.ExportIng)
    {
      uploadingImage.Visibility = Visibility.Visible;
      exportDoneImage.Visibility = Visibility.Collapsed;
      exportErrorImage.Visibility = Visibility.Collapsed;

      statesLabel.Visibility = Visibility.Visible;
      statesLabel.Content = "导出中...";
    }
    else if (exportState == ExportState.ExportDone)
    {
      uploadingImage.Visibility = Visibility.Collapsed;
      exportDoneImage.Visibility = Visibility.Visible;
      exportErrorImage.Visibility = Visibility.Collapsed;

      statesLabel.Visibility = Visibility.Visible;
      statesLabel.Content = "导出完成";
      // The continuation runs off the UI thread, so hiding the bar goes through the dispatcher. A
      // later call does not cancel this delayed hide, so the bar collapses three seconds after
      // this call whatever state it shows by then.
      Task.Delay(3000).ContinueWith(_ =>
      {
        Application.Current?.Dispatcher.Invoke(() =>
        {
          Visibility = Visibility.Collapsed;
        });
      });
    }
    else if(exportState == ExportState.ExportError)
    {
      uploadingImage.Visibility = Visibility.Collapsed;
      exportDoneImage.Visibility = Visibility.Collapsed;
      exportErrorImage.Visibility = Visibility.Visible;

      statesLabel.Visibility = Visibility.Visible;
      statesLabel.Content = "导出失败";

      Task.Delay(3000).ContinueWith(_ =>
      {
        Application.Current?.Dispatcher.Invoke(() =>
        {
          Visibility = Visibility.Collapsed;
        });
      });
    }
    else
    {
      // For any other state, the images and label are hidden at once and the bar itself is hidden
      // after three seconds.
      uploadingImage.Visibility = Visibility.Collapsed;
      exportDoneImage.Visibility = Visibility.Collapsed;
      exportErrorImage.Visibility = Visibility.Collapsed;
      statesLabel.Visibility = Visibility.Collapsed;
      statesLabel.Content = "";
      Task.Delay(3000).ContinueWith(_ =>
      {
        Application.Current?.Dispatcher.Invoke(() =>
        {
          Visibility = Visibility.Collapsed;
        });
      });
    }
  }
}
