/*
 * Mutable data holder for one location entry in portal statistics: a text location, an ISO
 * country, a combined lat/long string beside separate numeric latitude and longitude, a domain
 * list and a count. Strings and the list start empty, so they are non-null until a caller assigns
 * null. Nothing keeps LatLong in step with Latitude and Longitude.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PoweredBy.Domain.PortalStatistics;

public class Address
{
    public Address()
    { }

    private string _location = string.Empty;
    public string Location
    {
        get => _location;
        set => _location = value;
    }

    private string _isoCountry = string.Empty;
    public string IsoCountry
    {
        get => _isoCountry;
        set => _isoCountry = value;
    }

    private string _latLong = string.Empty;
    public string LatLong
    {
        get => _latLong;
        set => _latLong = value;
    }
    
    private List<string> _domains = [];
    public List<string> Domains
    {
        get => _domains;
        set => _domains = value;
    }
    
    private int _count;
    public int Count
    {
        get => _count;
        set => _count = value;
    }

    private double _latitude;
    public double Latitude
    {
        get => _latitude;
        set => _latitude = value;
    }

    private double _longitude;
    public double Longitude
    {
        get => _longitude;
        set => _longitude = value;
    }
}
