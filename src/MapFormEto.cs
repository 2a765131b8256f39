/*
 * Eto window whose WebView shows a Leaflet map centred on a latitude/longitude point. It adds a
 * marker and an orange rectangle reaching roughly radius metres each way from the centre.
 * GenerateMapWithBounds builds the whole HTML page as a string, and UpdateLocation loads it. Each
 * call therefore reloads the full page instead of moving the existing map.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

namespace NorriNex
{
    public class MapFormEtoAdvanced : Form
    {
        private WebView webView;

        public MapFormEtoAdvanced(double lat, double lon, double radius = 200.0)
        {
            Title = "Location Preview";
            Size = new Size(600, 400);
            Padding = new Padding(5);

            webView = new WebView();
            Content = webView;

            // Loading the first location here means the form shows a map as soon as it opens.
            UpdateLocation(lat, lon, radius);
        }

        public void UpdateLocation(double lat, double lon, double radius)
        {
            string htmlContent = GenerateMapWithBounds(lat, lon, radius);
            webView.LoadHtml(htmlContent);
        }

        /// <summary>
        /// Returns a complete page. Doubled braces in the interpolated string become literal braces
        /// in the CSS and JavaScript.
        /// </summary>
        private string GenerateMapWithBounds(double lat, double lon, double radius)
        {
            // Convert radius from meters to approximate degrees of latitude/longitude
            // This is a rough approximation - more accurate conversions would account for projection
            double latDelta = radius / 111320.0; // ~1 degree lat = 111.32 km
            // For example, radius 200 at lat 60 gives latDelta ≈ 0.0018°, and cos 60° = 0.5 gives
            // lonDelta ≈ 0.0036°. Near ±90° the cosine approaches zero and lonDelta grows without
            // bound.
            double lonDelta = radius / (111320.0 * Math.Cos(lat * Math.PI / 180.0)); // Adjust for latitude

            // These are half-widths on each side, so the rectangle spans twice the radius in each
            // direction.
            double minLat = lat - latDelta;
            double minLon = lon - lonDelta;
            double maxLat = lat + latDelta;
            double maxLon = lon + lonDelta;

            // The brace placeholders are Leaflet tile-template fields that Leaflet fills per tile.
            // They keep their single braces because the string is inserted as a value, not typed
            // into the interpolated literal, where C# would read them.
            string cartoStreetsUrl = "https://{s}.basemaps.cartocdn.com/rastertiles/voyager/{z}/{x}/{y}{r}.png";
            string cartoStreetsAttribution = "© OpenStreetMap contributors © CARTO";

            string esriSatelliteUrl = "https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}";
            string esriSatelliteAttribution = "Tiles © Esri &mdash; Source: Esri, i-cubed, USDA, USGS, AEX, GeoEye, Getmapping, Aerogrid, IGN, IGP, UPR-EGP, and the GIS User Community";

            // Every number goes through InvariantCulture so it prints with a dot; a culture that
            // writes 0,5 would break the JavaScript. The zoom only sets the starting view: a
            // radius above 2000 gives 14, above 1000 gives 15, above 500 gives 16, and anything
            // else gives 17. fitBounds then refits the view to the rectangle with 20-pixel
            // padding.
            return $@"
<!DOCTYPE html>
<html>
<head>
    <title>Location Map with OSM Bounds</title>
    <meta charset=""utf-8"" />
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.css"" />
    <style>
        body {{ margin: 0; padding: 0; font-family: Arial, sans-serif; }}
        #map {{ height: 100vh; width: 100vw; }}
        .leaflet-control-layers-toggle {{
            background-image: url(https://unpkg.com/leaflet@1.9.4/dist/images/layers.png);
            background-size: 26px 26px;
        }}
    </style>
</head>
<body>
    <div id=""map""></div>
    
    <script src=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.js""></script>
    <script>
        var zoom = 17;
        if ({radius.ToString(System.Globalization.CultureInfo.InvariantCulture)} > 2000) zoom = 14;
        else if ({radius.ToString(System.Globalization.CultureInfo.InvariantCulture)} > 1000) zoom = 15;
        else if ({radius.ToString(System.Globalization.CultureInfo.InvariantCulture)} > 500) zoom = 16;

        var cartoStreets = L.tileLayer('{cartoStreetsUrl}', {{ 
            maxZoom: 19, 
            attribution: '{cartoStreetsAttribution}' 
        }});

        var esriSatellite = L.tileLayer('{esriSatelliteUrl}', {{ 
            maxZoom: 19, 
            attribution: '{esriSatelliteAttribution}' 
        }});

        var map = L.map('map', {{
            center: [{lat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {lon.ToString(System.Globalization.CultureInfo.InvariantCulture)}],
            zoom: zoom,
            layers: [cartoStreets]
        }});

        var baseMaps = {{
            ""Streets"": cartoStreets,
            ""Satellite"": esriSatellite
        }};

        L.control.layers(baseMaps).addTo(map);

        var centerMarker = L.marker([{lat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {lon.ToString(System.Globalization.CultureInfo.InvariantCulture)}]).addTo(map);
        var bounds = [[{minLat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {minLon.ToString(System.Globalization.CultureInfo.InvariantCulture)}], [{maxLat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {maxLon.ToString(System.Globalization.CultureInfo.InvariantCulture)}]];
        var boundsRectangle = L.rectangle(bounds, {{color: '#ff7800', weight: 1}}).addTo(map);
        map.fitBounds(bounds, {{padding: [20, 20]}});
    </script>
</body>
</html>";
        }
    }
}
