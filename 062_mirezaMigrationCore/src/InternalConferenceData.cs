/*
 * Holds one conference record as plain mutable state: an identifier, a solution description, a
 * list of entry points, notes, a signature and nested parameters. Each sits behind a virtual
 * property that reads or writes its own backing field with no checks.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
  public class InternalConferenceData
  {

    private string conferenceId;

    /// <summary>
    /// The constructor sets nothing, so every property, EntryPoints included, stays null until a
    /// caller assigns it.
    /// </summary>
    public InternalConferenceData ()
    {
    }

    public virtual string ConferenceId
    {
      get {
        return conferenceId;
      }
      set {
        conferenceId = value;
      }
    }

    private InternalConferenceSolution conferenceSolution;

    public virtual InternalConferenceSolution ConferenceSolution
    {
      get {
        return conferenceSolution;
      }
      set {
        conferenceSolution = value;
      }
    }

    private IList<InternalEntryPoint> entryPoints;

    /// <summary>
    /// The getter returns the stored list reference itself, so a caller's edits to that list show
    /// up here.
    /// </summary>
    public virtual IList<InternalEntryPoint> EntryPoints
    {
      get {
        return entryPoints;
      }
      set {
        entryPoints = value;
      }
    }

    private string notes;

    public virtual string Notes
    {
      get {
        return notes;
      }
      set {
        notes = value;
      }
    }

    private string signature;

    public virtual string Signature
    {
      get {
        return signature;
      }
      set {
        signature = value;
      }
    }

    private InternalConferenceParameters parameters;

    public virtual InternalConferenceParameters Parameters
    {
      get {
        return parameters;
      }
      set {
        parameters = value;
      }
    }
  }
}
