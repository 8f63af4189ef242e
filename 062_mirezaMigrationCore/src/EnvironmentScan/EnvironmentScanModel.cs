/*
 * Holds the state of one environment scan: scanner status, report type, optional start and end
 * times, progress text, source options, and trial and license flags. Options, FileReport and
 * MailReport are typed as object, so readers must cast them back to whatever type was stored.
 */
using System;
using System.Collections.Generic;

using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan {
  public class EnvironmentScanModel {
    public Object Options {
      get;
      set;
    }
    public Object FileReport {
      get;
      set;
    }

    public Object MailReport {
      get;
      set;
    }
    public EnvironmentScannerStatus State {
      get;
      set;
    }
    public EnvironmentScanReportType ReportType {
      get;
      set;
    }
    public DateTime? Start {
      get;
      set;
    }
    public DateTime? End {
      get;
      set;
    }
    public bool OtherScanInProgress {
      get;
      set;
    }
    public string ProgressState {
      get;
      set;
    }

    public List<ScanSourceOption> ScanSourceOptions {
      get;
      set;
    }
    public bool IsTrial {
      get;
      set;
    }

    public bool HasLicense {
      get;
      set;
    }

  }
}
