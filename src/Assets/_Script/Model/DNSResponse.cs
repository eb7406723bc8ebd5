/*
 * Serializable shape of a DNS lookup reply: a list of answers, each holding a name, a numeric
 * type, TTL text and data.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DNSAnswer
{
    public string name;
    public int type;
    public string TTL;
    public string data;
}

[Serializable]
public class DNSResponse
{
    public List<DNSAnswer> Answer;
}
