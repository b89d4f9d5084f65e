/*
 * Holds a record's XML text together with a list of path strings.
 */
using System;
using System.Collections.Generic;

namespace Pop
{
  public class DataBaseObjectRepresentation
  {
    public String Xml;
    public IList<String> Paths;
  }
}
