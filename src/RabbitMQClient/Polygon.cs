/*
 * Parses a comma-separated list of name=value pairs into a PolygonData record and hands it to
 * PolygonEvent.thisPolygonEvent. Each pair is matched by substring against the known field names.
 * Unmatched pairs and pairs without exactly one '=' are skipped, and fields absent from the input
 * keep the zero set by the constructor. A value that fails to parse is logged and the whole record
 * is dropped.
 */
using System;
using System.Globalization;
using GalviVia;


namespace TransportManager.RabbitMQClient
{
    public class Polygon
    {
        private static TMLog log = TMLog.Logger;
        /// <summary>
        /// Flat record of four vertices plus the rate, cog, sog, altitude, productNumber and
        /// polygonID fields.
        /// </summary>
        public class PolygonData 
        { 
            public struct GPSPoint
            {
                public float latitude;
                public float longitude;
            }
            public GPSPoint vertices0;
            public GPSPoint vertices1;
            public GPSPoint vertices2;
            public GPSPoint vertices3;
            public float actualRate;
            public float targetRate;
            public float cog;
            public float sog;
            public float altitude;
            public Int32 productNumber;
            public Int32 polygonID;

            /// <summary>
            /// Zeros every field, so a value missing from the input is sent as 0.
            /// </summary>
            public PolygonData()
            {
                vertices0.latitude = 0;
                vertices0.longitude = 0;
                vertices1.latitude = 0;
                vertices1.longitude = 0; 
                vertices2.latitude = 0; 
                vertices2.longitude = 0; 
                vertices3.latitude = 0; 
                vertices3.longitude = 0;
                actualRate = 0; 
                targetRate = 0; 
                cog = 0; 
                sog = 0;
                altitude = 0;
                productNumber = 0; 
                polygonID = 0;
            }
        };

        static public void ParsePolygonData(String input)
        {
            // For example, 'vertices[0].x=44.1,vertices[0].y=-93.2' gives two pairs; a comma
            // inside a value would split that value.
            String[] split = input.Split(new char[] { ',' });
            PolygonData polygonData = new PolygonData();
            foreach (String val in split)
            {
                // 'a=b=c' splits into three parts and is skipped, as is a pair with no '='.
                String[] splitVal = val.Split(new char[] { '=' });
                if (splitVal.Length == 2)
                {
                    // Keys match by Contains, so a prefixed key such as 'data.cog' still matches,
                    // and the first test in the chain wins. polygonID ignores the input value and
                    // takes GlobalInfo.polygonCount. productNumber is parsed with the current
                    // culture, so '3.0' fails. An out-of-range number throws OverflowException,
                    // which this catch does not handle.
                    try
                    {
                        // The x values are stored as latitude and the y values as longitude.
                        // Numbers are parsed with a dot as the decimal separator, whatever the
                        // device's culture.
                        if (splitVal[0].Contains("vertices[0].x"))
                            polygonData.vertices0.latitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("vertices[0].y"))
                            polygonData.vertices0.longitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("vertices[1].x"))
                            polygonData.vertices1.latitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("vertices[1].y"))
                            polygonData.vertices1.longitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("vertices[2].x"))
                            polygonData.vertices2.latitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("vertices[2].y"))
                            polygonData.vertices2.longitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("vertices[3].x"))
                            polygonData.vertices3.latitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("vertices[3].y"))
                            polygonData.vertices3.longitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("targetRate"))
                            polygonData.targetRate = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("actualRate"))
                            polygonData.actualRate = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("cog"))
                            polygonData.cog = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("sog"))
                            polygonData.sog = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("altitude"))
                            polygonData.altitude = (float)Convert.ToDouble(splitVal[1], CultureInfo.InvariantCulture);
                        else if (splitVal[0].Contains("productNumber"))
                            polygonData.productNumber = Convert.ToInt32(splitVal[1]);
                        else if (splitVal[0].Contains("polygonID"))
                            polygonData.polygonID = GlobalInfo.polygonCount;
                    }
                    catch (FormatException fe)
                    {
                        log.Write(MessageHeader.ERROR, splitVal[0] + ": " + splitVal[1], "ParsePolygonData");
                        log.Write(MessageHeader.ERROR, fe.ToString(), "ParsePolygonData");
                        // Returning drops the whole record, including fields parsed before the bad
                        // value.
                        return;
                    }
                }
            }
            // thisPolygonEvent is used without a check, so it must be set before any input is
            // parsed.
            PolygonEvent.thisPolygonEvent.SendPolygonData(polygonData);
        }
    }
}
