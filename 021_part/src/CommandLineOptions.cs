/*
 * Holds three command-line settings, a file path and two flags, as properties over private fields,
 * each tagged with an Option attribute that carries its description. Program sets
 * WindowsApplication on a new instance, passes the process arguments to ParseArgs and then hands
 * the object to the main form.
 */
using System.IO;
using System.IO.Compression;
using System.Drawing.Design;

sealed class CommandLineOptions : mireza.Common.CommandLineParser
{
    // --file=<File Name>
    private string file;

    // --start
    private bool start;

    // --restarted
    private bool restarted;

    public CommandLineOptions()
    {
    }

    /// <summary>
    /// Stays null until a value is assigned; the two flags below likewise stay false.
    /// </summary>
    [mireza.Common.Option("Specify the path to the configuration file to load")]
    public string File
    {
        get
        {
            return this.file;
        }
        set
        {
            this.file = value;
        }
    }

    [mireza.Common.Option("Start the migration process immediately")]
    public bool Start
    {
        get
        {
            return this.start;
        }
        set
        {
            this.start = value;
        }
    }

    [mireza.Common.Option("If ZenroVo self-restarted")]
    public bool Restarted
    {
        get
        {
            return this.restarted;
        }
        set
        {
            this.restarted = value;
        }
    }

}
