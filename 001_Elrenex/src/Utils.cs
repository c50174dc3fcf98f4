/*
 * Serializable data shapes for an IP lookup reply: address, type, location fields and nested
 * connection details.
 */
using System;

[Serializable]
public class IpWhoIsResponse
{
    public string ip;
    public string type;
    public string country;
    public string region;
    public string city;
    public ConnectionInfo connection;
}

[Serializable]
public class ConnectionInfo
{
    public string isp;
    public string org;
}
