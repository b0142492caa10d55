/*
 * Finds which zone string a Point falls in by testing it against fixed sets of polygons, and
 * supplies those sets for four named areas. Each public getXPoints method builds a fresh
 * List<MapPolygon>, one entry per private getter, and each getter returns a new hard-coded Point
 * array; each array is paired with two string arguments. getZoneForPoint takes such a list and
 * asks MapHelper.IsPointInPolygon whether the point lies inside each polygon's points. It returns
 * that polygon's ticketCode, and if there is no exact hit it retries each polygon with the point
 * nudged a small step in four directions. The first match in list order wins, so the order in
 * which the getXPoints methods add polygons decides the result wherever shapes touch or overlap.
 * The class holds no fields, so calls share no state.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Static and stateless. Each call builds new lists and arrays, so a caller can change what it
    /// gets back without affecting any other caller.
    /// </summary>
    public static class MapPolygonHelper
    {
        /// <summary>
        /// Returns the ticketCode of the first polygon in mapPolygons that contains point, or null
        /// if none does. The search has two passes. The first tests the exact point against every
        /// polygon. The second walks the polygons again, testing the exact point and then four
        /// shifted copies for each one, so a point just outside a border can still be placed. A
        /// null list throws on ToArray, and an empty list returns null. Each polygon may cost up to
        /// six IsPointInPolygon calls, so a miss on the 60-polygon Malmo list makes up to 360
        /// calls.
        /// </summary>
        public static string getZoneForPoint(Point point, List<MapPolygon> mapPolygons)
        {
            // A polygon that holds the point itself wins over one that only holds an offset point.
            foreach (var mapPolygon in mapPolygons.ToArray())
            {
                // ToArray iterates over a copy of the list, so changing mapPolygons while the loop
                // runs cannot cause an enumeration exception. Whether a point exactly on an edge
                // counts as inside is decided by MapHelper.IsPointInPolygon.
                if (MapHelper.IsPointInPolygon(point, mapPolygon.points))
                {
                    // The method returns at the first hit, so if polygons overlap, the one added
                    // earlier by the getXPoints method wins.
                    return mapPolygon.ticketCode;
                }
            }

            // This pass is reached only when the exact point is in no polygon. For each polygon in
            // turn it tries the point and then the four nudged copies before moving on. A
            // near-border point therefore goes to the earliest polygon that any nudge reaches, not
            // to the polygon it is closest to.
            foreach (var mapPolygon in mapPolygons.ToArray())
            {
                if (MapHelper.IsPointInPolygon(point, mapPolygon.points))
                {
                    // The numbers in these console messages (1 to 5) record which of the five
                    // tests matched: 1 is the exact point, and 2 to 5 are +Y, +X, -Y and -X.
                    Console.WriteLine("Found point 1");
                    return mapPolygon.ticketCode;
             
                }

                // The nudge size is in the same units as the stored coordinates. For example, a
                // point at (56.663, 16.36) is retried at (56.663, 16.36005), (56.66305, 16.36),
                // (56.663, 16.35995) and (56.66295, 16.36).
                double offsetValue = 0.00005;

                // Xamarin.Forms Point is a struct, so this assignment copies it. Changing
                // offsetPoint below leaves the caller's point untouched, which lets each nudge
                // start again from the original value.
                Point offsetPoint = point;
                // Y holds the second value passed to the Point constructor in the getters below.
                // This first nudge moves along that second coordinate.
                offsetPoint.Y += offsetValue;

                // A match here means the point lies at most 0.00005 below or on this polygon's
                // edge in Y, measured against the shapes IsPointInPolygon reports.
                if (MapHelper.IsPointInPolygon(offsetPoint, mapPolygon.points))
                {
                    Console.WriteLine("Found point 2");
                    return mapPolygon.ticketCode;
                }

                // The point is reset before every nudge, so the steps never add up. Each test is
                // exactly one step away from the original point along one axis, never diagonal.
                offsetPoint = point;
                // X holds the first value passed to the Point constructor, so this nudge moves
                // along the first coordinate.
                offsetPoint.X += offsetValue;

                // The third test in this polygon's sequence. It only runs if the exact point and
                // the +Y nudge both missed this polygon.
                if (MapHelper.IsPointInPolygon(offsetPoint, mapPolygon.points))
                {
                    Console.WriteLine("Found point 3");
                    return mapPolygon.ticketCode;
                }

                // The point is reset again before the nudge in the opposite direction, so this
                // step is -0.00005 from the original point and not from the +X copy.
                offsetPoint = point;
                offsetPoint.Y -= offsetValue;

                // A point sitting just past the upper Y side of a shape can be caught by this
                // test.
                if (MapHelper.IsPointInPolygon(offsetPoint, mapPolygon.points))
                {
                    Console.WriteLine("Found point 4");
                    return mapPolygon.ticketCode;
                }

                // The last nudge, along the first coordinate in the negative direction. The four
                // nudges cover only the two axes, so a point just past a corner and outside along
                // both axes at once is not caught.
                offsetPoint = point;
                offsetPoint.X -= offsetValue;

                // If this misses too, the loop moves on to the next polygon, which then gets its
                // own exact test and four nudges.
                if (MapHelper.IsPointInPolygon(offsetPoint, mapPolygon.points))
                {
                    Console.WriteLine("Found point 5");
                    return mapPolygon.ticketCode;
                }


            }

            // Null means no polygon contains the point or any of its four nudged copies. Callers
            // must expect this, because the lists below cover only bounded areas.
            return null;
        }

        /// <summary>
        /// Builds the Kalmar set of 13 polygons. Each time a polygon is added, its getter runs
        /// again, so every call returns a new list with new point arrays. Several polygons share
        /// the same second argument, so getZoneForPoint can return the same string for separate,
        /// unconnected shapes.
        /// </summary>
        public static List<MapPolygon> getKalmarPoints()
        {
            // The list is created on every call and is not cached, so callers may sort, trim or
            // add to it freely.
            var result = new List<MapPolygon>();

            // The first argument is the vertex array and the other two strings are passed to
            // MapPolygon as they stand. Because this polygon is added first, it wins over any
            // later Kalmar shape that also contains the point.
            result.Add(new MapPolygon(getKalmarRed(), "30053", "#88FF0000"));
            // Six yellow-named polygons follow, and all of them take the same pair of strings.
            // Splitting a zone into several arrays lets it cover separate areas without one
            // polygon having to join them.
            result.Add(new MapPolygon(getKalmarYellow(), "30054", "#88FFFF00"));
            result.Add(new MapPolygon(getKalmarYellow2(), "30054", "#88FFFF00"));
            result.Add(new MapPolygon(getKalmarYellow3(), "30054", "#88FFFF00"));
            result.Add(new MapPolygon(getKalmarYellow4(), "30054", "#88FFFF00"));
            result.Add(new MapPolygon(getKalmarYellow5(), "30054", "#88FFFF00"));
            result.Add(new MapPolygon(getKalmarYellow6(), "30054", "#88FFFF00"));
            // Four green-named polygons share one pair of strings. They come after the yellow
            // ones, so where a green shape overlaps a yellow one, the yellow match is found first.
            result.Add(new MapPolygon(getKalmarGreen(), "30057", "#8800FF00"));
            result.Add(new MapPolygon(getKalmarGreen2(), "30057", "#8800FF00"));
            result.Add(new MapPolygon(getKalmarGreen3(), "30057", "#8800FF00"));
            result.Add(new MapPolygon(getKalmarGreen4(), "30057", "#8800FF00"));
            // The last two Kalmar polygons use their own pair of strings. Being last, they match
            // only when no earlier Kalmar shape holds the point or one of its nudges.
            result.Add(new MapPolygon(getKalmarGreenLong(), "30058", "#881E824C"));
            result.Add(new MapPolygon(getKalmarGreenLong2(), "30058", "#881E824C"));



            // The list order shown here is the priority order getZoneForPoint uses.
            return result;
        }

        /// <summary>
        /// Builds the Malmo set of 60 polygons, grouped by name: red, red "all time", blue, green,
        /// one special green and white. The order matters here because many shapes share exact
        /// vertices with each other. For example, Blue3 and Blue4 are stretches of Red2's outline
        /// in reverse order, and the White shapes reuse vertices from the Red and Green shapes. A
        /// point on such a shared border goes to whichever group is added first.
        /// </summary>
        public static List<MapPolygon> getMalmoPoints()
        {
            var result = new List<MapPolygon>();

            // The 22 red-named polygons are added first, so on any border they share with the
            // blue, green or white shapes, a red match is found before the others are checked.
            result.Add(new MapPolygon(getMalmoRed(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed2(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed3(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed4(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed5(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed6(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed7(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed8(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed9(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed10(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed11(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed12(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed13(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed14(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed15(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed16(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed17(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed18(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed19(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed20(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed21(), "401", "#88FF0000"));
            result.Add(new MapPolygon(getMalmoRed22(), "401", "#88FF0000"));
            // The four "all time" red shapes use a different pair of strings from the other reds.
            // Each shares vertices with neighbouring shapes: White2, Red2, White8, Green5, Green6,
            // White7 and White9.
            result.Add(new MapPolygon(getMalmoRedAllTime(), "404", "#AAFF0000"));
            result.Add(new MapPolygon(getMalmoRedAllTime2(), "404", "#AAFF0000"));
            result.Add(new MapPolygon(getMalmoRedAllTime3(), "404", "#AAFF0000"));
            result.Add(new MapPolygon(getMalmoRedAllTime4(), "404", "#AAFF0000"));

            // The five blue shapes are tested after every red one. Blue, Blue2, Blue3 and Blue4
            // are traced along the outlines of Red3, Red5 and Red2, so a point on those shared
            // edges goes to red.
            result.Add(new MapPolygon(getMalmoBlue(), "410", "#880000FF"));
            result.Add(new MapPolygon(getMalmoBlue2(), "410", "#880000FF"));
            result.Add(new MapPolygon(getMalmoBlue3(), "410", "#880000FF"));
            result.Add(new MapPolygon(getMalmoBlue4(), "410", "#880000FF"));
            result.Add(new MapPolygon(getMalmoBlue5(), "410", "#880000FF"));
         
            // The 19 green-named polygons come next. Some of them, such as Green9 to Green17, are
            // small, separate shapes well away from the others.
            result.Add(new MapPolygon(getMalmoGreen(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen2(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen3(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen4(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen5(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen6(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen7(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen8(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen9(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen10(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen11(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen12(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen13(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen14(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen15(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen16(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen17(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen18(), "403", "#8800FF00"));
            result.Add(new MapPolygon(getMalmoGreen19(), "403", "#8800FF00"));

            // This polygon's first three vertices are also vertices of getMalmoGreen. Because it
            // is added after the green group, a point on that shared stretch of edge goes to green
            // first.
            result.Add(new MapPolygon(getMalmoGreenSpecial(), "405", "#881E824C"));
       

            // The nine white shapes are added last. Their vertices are largely taken from the red,
            // green and "all time" shapes, so white acts as the fill between them. It only wins
            // for points that no earlier shape claims.
            result.Add(new MapPolygon(getMalmoWhite(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite2(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite3(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite4(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite5(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite6(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite7(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite8(), "402", "#BBFFFFFF"));
            result.Add(new MapPolygon(getMalmoWhite9(), "402", "#BBFFFFFF"));


            // The list has 60 entries in total, and on a miss getZoneForPoint may test all 60 of
            // them six times.
            return result;
        }

        /// <summary>
        /// Builds the Ostersund set of 9 polygons. Orange comes first, so its shared edges take
        /// priority. The Blue and Blue2 shapes sit on corners of the Orange outline: Blue's
        /// vertices are four of Orange's in reverse order.
        /// </summary>
        public static List<MapPolygon> getOstersundPoints()
        {
            var result = new List<MapPolygon>();

          
            // Orange2 is a small shape whose two outer corners are vertices of getOstersundOrange,
            // so it fills a stretch along Orange's boundary.
            result.Add(new MapPolygon(getOstersundOrange(), "46", "#88FF7400"));
            result.Add(new MapPolygon(getOstersundOrange2(), "46", "#88FF7400"));
            // getOstersundYellow starts with two vertices of getOstersundOrange, so the two shapes
            // share one edge. A point on that edge goes to orange because orange is added first.
            result.Add(new MapPolygon(getOstersundYellow(), "45", "#88FFF400"));
            result.Add(new MapPolygon(getOstersundYellow2(), "45", "#88FFF400"));


            // Green and Yellow2 share a four-vertex stretch of boundary. Yellow2 is added earlier,
            // so points on that stretch go to yellow.
            result.Add(new MapPolygon(getOstersundGreen(), "44", "#8800FF00"));
            result.Add(new MapPolygon(getOstersundGreen2(), "44", "#8800FF00"));
            result.Add(new MapPolygon(getOstersundGreen3(), "44", "#8800FF00"));

            // The two blue shapes come last, so the orange polygon, which meets Blue along four
            // vertices, is checked before either of them.
            result.Add(new MapPolygon(getOstersundBlue(), "47", "#880000FF"));
            result.Add(new MapPolygon(getOstersundBlue2(), "47", "#880000FF"));



            // The same ordering rule applies here: an earlier entry takes any point it shares with
            // a later one.
            return result;
        }

        /// <summary>
        /// Builds the Vaxjo set of 6 polygons. The first shape uses one pair of strings and the
        /// five green shapes another, so a point matched by the first shape is never given the
        /// green string.
        /// </summary>
        public static List<MapPolygon> getVaxjoPoints()
        {
            var result = new List<MapPolygon>();

            // This shape is added first, so if it and a green shape both contain a point, or both
            // contain one of its nudged copies, this shape wins.
            result.Add(new MapPolygon(getVaxjoBlue(), "4001", "#88AEE3FB"));

            // The five green arrays share one pair of strings. getZoneForPoint returns the same
            // ticketCode whichever of them matches.
            result.Add(new MapPolygon(getVaxjoGreen(), "4002", "#88B8C82D"));
            result.Add(new MapPolygon(getVaxjoGreen2(), "4002", "#88B8C82D"));
            result.Add(new MapPolygon(getVaxjoGreen3(), "4002", "#88B8C82D"));
            result.Add(new MapPolygon(getVaxjoGreen4(), "4002", "#88B8C82D"));
            result.Add(new MapPolygon(getVaxjoGreen5(), "4002", "#88B8C82D"));



            return result;
        }


        /// <summary>
        /// Every getter below builds a new array on each call, and the first constructor value goes
        /// to Point.X and the second to Point.Y. None of them repeats the first vertex at the end,
        /// so closing each outline is left to whatever consumes the array. This one has 13
        /// vertices, and getKalmarPoints adds it first.
        /// </summary>
        static Point[] getKalmarRed()
        {
            return new Point[]
            {
                new Point(56.661475, 16.361657),
                new Point(56.661722, 16.360649),
                new Point(56.662147, 16.360992),
                new Point(56.663279, 16.360048),
                new Point(56.663998, 16.360220),
                new Point(56.664918, 16.359404),
                new Point(56.665343, 16.359318),
                new Point(56.665413, 16.365193),
                new Point(56.663998, 16.366491),
                new Point(56.664128, 16.367016),
                new Point(56.663350, 16.367800),
                new Point(56.662831, 16.366072),
                new Point(56.662713, 16.366147),
            };
        }

        /// <summary>
        /// A four-vertex Kalmar shape. Its first and last vertices lie close to vertices of
        /// getKalmarRed, but none of them is identical.
        /// </summary>
        static Point[] getKalmarYellow()
        {
            return new Point[]
            {
                new Point(56.664667, 16.359555),
                new Point(56.664517, 16.359066),
                new Point(56.664219, 16.359281),
                new Point(56.664205, 16.359994)
            };
        }


        /// <summary>
        /// A four-vertex Kalmar shape added third. Its corners are not copied from any other Kalmar
        /// array shown.
        /// </summary>
        static Point[] getKalmarYellow2()
        {
            return new Point[]
            {
                new Point(56.665891, 16.363422),
                new Point(56.666127, 16.364530),
                new Point(56.665708, 16.364935),
                new Point(56.665531, 16.363666)
            };
        }

        /// <summary>
        /// Eight vertices. The first lies near getKalmarRed's vertex (56.665413, 16.365193) without
        /// matching it exactly.
        /// </summary>
        static Point[] getKalmarYellow3()
        {
            return new Point[]
            {
                new Point(56.665257, 16.365372),
                new Point(56.664921, 16.365694),
                new Point(56.664986, 16.365876),
                new Point(56.664269, 16.366617),
                new Point(56.664432, 16.367185),
                new Point(56.663863, 16.367657),
                new Point(56.664187, 16.368763),
                new Point(56.665475, 16.367561)
            };
        }

        /// <summary>
        /// A four-vertex shape that lies mostly below the smallest first coordinate of getKalmarRed
        /// (56.661475).
        /// </summary>
        static Point[] getKalmarYellow4()
        {
            return new Point[]
            {
                new Point(56.660988, 16.362846),
                new Point(56.661206, 16.361504),
                new Point(56.661369, 16.361644),
                new Point(56.661136, 16.362910)
            };
        }

        /// <summary>
        /// Six vertices. The first two run along a narrow band, and the shape ends near (56.662987,
        /// 16.366874).
        /// </summary>
        static Point[] getKalmarYellow5()
        {
            return new Point[]
            {
                new Point(56.661584, 16.362787),
                new Point(56.661475, 16.362926),
                new Point(56.662303, 16.365946),
                new Point(56.662999, 16.367325),
                new Point(56.662987, 16.366874),
                new Point(56.662456, 16.365785)
            };
        }

        /// <summary>
        /// A four-vertex Kalmar shape. Its first coordinate ranges only from 56.662063 to
        /// 56.662651.
        /// </summary>
        static Point[] getKalmarYellow6()
        {
            return new Point[]
            {
                new Point(56.662571, 16.367910),
                new Point(56.662651, 16.368049),
                new Point(56.662082, 16.368505),
                new Point(56.662063, 16.368292)
            };
        }

        /// <summary>
        /// The largest Kalmar array, with 18 vertices. Its outline turns back on itself several
        /// times: for example, the first coordinate rises from 56.663058 to 56.663580 and then
        /// falls again.
        /// </summary>
        static Point[] getKalmarGreen()
        {
            return new Point[]
            {
                new Point(56.666206, 16.364670),
                new Point(56.665923, 16.364970),
                new Point(56.666021, 16.365394),
                new Point(56.665634, 16.365758),
                new Point(56.666015, 16.367073),
                new Point(56.663751, 16.369192),
                new Point(56.663485, 16.368285),
                new Point(56.663058, 16.367679),
                new Point(56.662878, 16.367904),
                new Point(56.663580, 16.369605),
                new Point(56.663008, 16.370195),
                new Point(56.663099, 16.370576),
                new Point(56.663742, 16.371466),
                new Point(56.664709, 16.370522),
                new Point(56.665148, 16.371928),
                new Point(56.666315, 16.370817),
                new Point(56.666015, 16.369481),
                new Point(56.666928, 16.368387)
            };
        }

        

        /// <summary>
        /// A four-vertex shape whose second coordinate runs from 16.356312 to 16.357930, west of
        /// the other Kalmar shapes.
        /// </summary>
        static Point[] getKalmarGreen2()
        {
            return new Point[]
            {
                new Point(56.663668, 16.356312),
                new Point(56.663456, 16.356740),
                new Point(56.663836, 16.357930),
                new Point(56.664104, 16.357594)
            };
        }

        /// <summary>
        /// Eight vertices. The second and third share the second coordinate 16.361011, so that edge
        /// runs straight along the first axis.
        /// </summary>
        static Point[] getKalmarGreen3()
        {
            return new Point[]
            {
                new Point(56.659597, 16.360255),
                new Point(56.658977, 16.361011),
                new Point(56.658630, 16.361011),
                new Point(56.658697, 16.362239),
                new Point(56.658830, 16.362234),
                new Point(56.659001, 16.361590),
                new Point(56.659122, 16.361290),
                new Point(56.659664, 16.360469)
            };
        }

        /// <summary>
        /// Six vertices, the last of which is added after getKalmarGreen3 in the list.
        /// </summary>
        static Point[] getKalmarGreen4()
        {
            return new Point[]
            {
                new Point(56.661601, 16.366906),
                new Point(56.661398, 16.366987),
                new Point(56.661864, 16.369685),
                new Point(56.662188, 16.369465),
                new Point(56.661994, 16.368714),
                new Point(56.661834, 16.368805)
            };
        }

        /// <summary>
        /// Ten vertices covering a small span, with the second coordinate between 16.371123 and
        /// 16.372094.
        /// </summary>
        static Point[] getKalmarGreenLong()
        {
            return new Point[]
            {
                new Point(56.664231, 16.371123),
                new Point(56.663869, 16.371466),
                new Point(56.663969, 16.371799),
                new Point(56.664181, 16.372040),
                new Point(56.664493, 16.372009),
                new Point(56.664868, 16.371718),
                new Point(56.664995, 16.372094),
                new Point(56.665154, 16.371960),
                new Point(56.664968, 16.371311),
                new Point(56.664399, 16.371826)
            };
        }

        /// <summary>
        /// Thirteen vertices, and the last Kalmar polygon tested, so it only matches a point that
        /// no other Kalmar shape claims.
        /// </summary>
        static Point[] getKalmarGreenLong2()
        {
            return new Point[]
            {
                new Point(56.660593, 16.359718),
                new Point(56.660281, 16.359788),
                new Point(56.660263, 16.359638),
                new Point(56.661507, 16.357653),
                new Point(56.661380, 16.358458),
                new Point(56.661065, 16.359123),
                new Point(56.660726, 16.359509),
                new Point(56.660962, 16.360088),
                new Point(56.660460, 16.361488),
                new Point(56.660207, 16.360823),
                new Point(56.660463, 16.360576),
                new Point(56.660693, 16.360501),
                new Point(56.660826, 16.360276)
            };
        }

        /// <summary>
        /// The vertex (55.609287, 12.972761) appears twice in a row. Point-in-polygon results for
        /// this shape therefore depend on how MapHelper handles an edge of zero length.
        /// </summary>
        static Point[] getMalmoRed()
        {
            return new Point[]
            {
                new Point(55.615577, 12.980658),
                new Point(55.617389, 12.979950),
                new Point(55.616743, 12.975355),
                new Point(55.615547, 12.975827),
                new Point(55.614907, 12.970897),
                new Point(55.609287, 12.972761),
                new Point(55.609287, 12.972761),
                new Point(55.609905, 12.977375),
                new Point(55.606766, 12.979091),
                new Point(55.607287, 12.982525),
                new Point(55.610487, 12.981924),
                new Point(55.610111, 12.978727),
                new Point(55.614923, 12.976581),
    
            };
        }

        /// <summary>
        /// Twenty-five vertices. The last eight, read backwards, are the whole of getMalmoBlue3,
        /// and another six, read backwards, are the whole of getMalmoBlue4. Red2 therefore wraps
        /// around both blue shapes, and they meet it along shared borders.
        /// </summary>
        static Point[] getMalmoRed2()
        {
            return new Point[]
            {
                new Point(55.599596, 12.995984),
                new Point(55.597141, 12.99652),
                new Point(55.595147, 12.997701),
                new Point(55.594771, 13.000115),
                new Point(55.594668, 13.003011),
                new Point(55.594928, 13.004041),
                new Point(55.595789, 13.003247),
                new Point(55.596286, 13.006445),
                new Point(55.597559, 13.006209),
                new Point(55.598111, 13.009395),
                new Point(55.600293, 13.007217),
                new Point(55.59992, 13.004993),
                new Point(55.598114, 13.006479),
                new Point(55.597759, 13.006045),
                new Point(55.596677, 13.002215),
                new Point(55.596753, 13.001222),
                new Point(55.599814, 13.001131),
                new Point(55.599706, 12.998793),
                new Point(55.59902, 12.998857),
                new Point(55.599066, 12.999634),
                new Point(55.598969, 12.999656),
                new Point(55.598902, 12.998900),
                new Point(55.598638, 12.998883),
                new Point(55.598605, 12.998036),
                new Point(55.599657, 12.997886),
            };
        }

        /// <summary>
        /// Sixteen vertices. (55.60676, 13.001319) appears twice in a row. The stretch from it to
        /// (55.606736, 12.999071) traces getMalmoBlue in reverse, and the shape also shares
        /// vertices with Red2, Red4 and Red5.
        /// </summary>
        static Point[] getMalmoRed3()
        {
            return new Point[]
            {
                 new Point(55.599596, 12.995984),
                 new Point(55.599657, 12.997886),
                 new Point(55.599706, 12.998793),
                 new Point(55.599814, 13.001131),
                 new Point(55.59992, 13.004993),
                 new Point(55.600293, 13.007217),
                 new Point(55.603202, 13.004696),
                 new Point(55.603663, 13.004698),
                 new Point(55.607736, 13.004371),
                 new Point(55.60676, 13.001319),
                 new Point(55.60676, 13.001319),
                 new Point(55.605599, 13.001432),
                 new Point(55.605536, 12.999077),
                 new Point(55.606736, 12.999071),
                 new Point(55.605506, 12.992411),
                 new Point(55.602536, 12.994729),
            };
        }

        /// <summary>
        /// Seven vertices, two of them taken from getMalmoRed3: (55.605506, 12.992411) and
        /// (55.606736, 12.999071). The two shapes meet along the edge between those points.
        /// </summary>
        static Point[] getMalmoRed4()
        {
            return new Point[]
            {
                new Point(55.605506, 12.992411),
                new Point(55.606736, 12.999071),
                new Point(55.607578, 12.998119),
                new Point(55.606035, 12.992002),
                new Point(55.60579, 12.992154),
                new Point(55.605427, 12.990469),
                new Point(55.60519, 12.99062),
            };
        }

        /// <summary>
        /// Thirteen vertices. The run from (55.607736, 13.004371) to (55.603663, 13.004698) traces
        /// getMalmoBlue2's outline in reverse, so the two shapes share that border.
        /// </summary>
        static Point[] getMalmoRed5()
        {
            return new Point[]
            {
                new Point(55.607578, 12.998119),
                new Point(55.606736, 12.999071),
                new Point(55.60676, 13.001319),
                new Point(55.607736, 13.004371),
                new Point(55.607799, 13.006249),
                new Point(55.606096, 13.00641),
                new Point(55.605527, 13.007922),
                new Point(55.604157, 13.008491),
                new Point(55.603663, 13.004698),
                new Point(55.603202, 13.004696),
                new Point(55.602421, 13.00535),
                new Point(55.605457, 13.014153),
                new Point(55.609299, 13.012308)
            };

        }

        /// <summary>
        /// Eighteen vertices. Many of them reappear in getMalmoWhite3, getMalmoWhite4 and
        /// getMalmoWhite5, which are added later and so lose to this shape on the shared edges.
        /// </summary>
        static Point[] getMalmoRed6()
        {
            return new Point[]
            {
                new Point(55.608281, 13.013440),
                new Point(55.60796, 13.013558),
                new Point(55.607978, 13.013965),
                new Point(55.607742, 13.015199),
                new Point(55.606499, 13.020306),
                new Point(55.605584, 13.023857),
                new Point(55.604475, 13.022484),
                new Point(55.604324, 13.022903),
                new Point(55.605354, 13.024276),
                new Point(55.604481, 13.025939),
                new Point(55.604639, 13.026368),
                new Point(55.605596, 13.024533),
                new Point(55.606518, 13.026314),
                new Point(55.606972, 13.027237),
                new Point(55.608202, 13.021508),
                new Point(55.606754, 13.020381),
                new Point(55.607984, 13.01521),
                new Point(55.608275, 13.013815)
            };
        }

        /// <summary>
        /// Seventeen vertices that fold back along a narrow strip. Its last six vertices are the
        /// first six of getMalmoWhite6, and it also shares vertices with White7 and White8.
        /// </summary>
        static Point[] getMalmoRed7()
        {
            return new Point[]
            {
                new Point(55.594818, 13.00361),
                new Point(55.593886, 13.004425),
                new Point(55.592703, 13.005321),
                new Point(55.590494, 13.00553),
                new Point(55.590415, 13.006018),
                new Point(55.591414, 13.007108),
                new Point(55.590698, 13.01074),
                new Point(55.5915, 13.011216),
                new Point(55.592073, 13.007547),
                new Point(55.596244, 13.00947),
                new Point(55.598035, 13.009725),
                new Point(55.598111, 13.009395),
                new Point(55.596195, 13.008982),
                new Point(55.591091, 13.006348),
                new Point(55.590727, 13.00579),
                new Point(55.59277, 13.005586),
                new Point(55.594928, 13.004041)
            };
        }

        /// <summary>
        /// A four-vertex shape with a second coordinate near 12.991. It is far south of the other
        /// red shapes (first coordinate about 55.548).
        /// </summary>
        static Point[] getMalmoRed8()
        {
            return new Point[]
            {
                new Point(55.54875, 12.99106),
                new Point(55.548723, 12.991184),
                new Point(55.548255, 12.991232),
                new Point(55.548286, 12.991125)
            };
        }

        

        /// <summary>
        /// Four vertices forming a narrow strip. The second coordinate spans 12.97198 to 12.974142
        /// while the first changes by less than 0.00024.
        /// </summary>
        static Point[] getMalmoRed9()
        {
            return new Point[]
            {
                new Point(55.563087, 12.971991),
                new Point(55.563214, 12.97198),
                new Point(55.563147, 12.974142),
                new Point(55.562978, 12.974126)
            };
        }

        /// <summary>
        /// Six vertices in a narrow band. The first coordinate spans about 0.0019 while the second
        /// changes by at most 0.0005.
        /// </summary>
        static Point[] getMalmoRed10()
        {
            return new Point[]
            {
                new Point(55.56575, 12.975344),
                new Point(55.565756, 12.975617),
                new Point(55.564458, 12.975462),
                new Point(55.564473, 12.975284),
                new Point(55.563857, 12.975192),
                new Point(55.563872, 12.975117)
            };
        }

        /// <summary>
        /// A tiny four-vertex shape, about 0.00013 by 0.00005. At this size the 0.00005 nudges in
        /// getZoneForPoint reach past it from nearby points.
        /// </summary>
        static Point[] getMalmoRed11()
        {
            return new Point[]
            {
                new Point(55.562868, 12.974980),
                new Point(55.562871, 12.975019),
                new Point(55.562738, 12.975001),
                new Point(55.562745, 12.974968)
            };
        }

        /// <summary>
        /// Eight vertices forming a thin stepped strip, with the second coordinate between
        /// 12.977175 and 12.977539.
        /// </summary>
        static Point[] getMalmoRed12()
        {
            return new Point[]
            {
                new Point(55.565038, 12.977285),
                new Point(55.565031, 12.977432),
                new Point(55.565242, 12.977451),
                new Point(55.56524, 12.977539),
                new Point(55.564677, 12.977445),
                new Point(55.564679, 12.977309),
                new Point(55.564295, 12.977252),
                new Point(55.564306, 12.977175)
            };
        }

        /// <summary>
        /// A four-vertex strip whose second coordinate stays between 12.977027 and 12.977236.
        /// </summary>
        static Point[] getMalmoRed13()
        {
            return new Point[]
            {
                new Point(55.562748, 12.977057),
                new Point(55.56274, 12.977236),
                new Point(55.562348, 12.977191),
                new Point(55.562352, 12.977027)
            };
        }

        /// <summary>
        /// Four vertices. The second coordinate runs from 12.977243 to 12.978648.
        /// </summary>
        static Point[] getMalmoRed14()
        {
            return new Point[]
            {
                new Point(55.561421, 12.977479),
                new Point(55.561567, 12.977243),
                new Point(55.561488, 12.978648),
                new Point(55.561367, 12.978391)
            };
        }

        /// <summary>
        /// Eight vertices forming a narrow stepped strip that runs along the second coordinate from
        /// 12.979131 to 12.981711.
        /// </summary>
        static Point[] getMalmoRed15()
        {
            return new Point[]
            {
                new Point(55.561233, 12.979163),
                new Point(55.561300, 12.979131),
                new Point(55.561264, 12.980021),
                new Point(55.561342, 12.980021),
                new Point(55.561285, 12.981711),
                new Point(55.561245, 12.981706),
                new Point(55.561279, 12.980917),
                new Point(55.561197, 12.980890)
            };
        }

        /// <summary>
        /// A small four-vertex shape, under 0.00025 across in the first coordinate.
        /// </summary>
        static Point[] getMalmoRed16()
        {
            return new Point[]
            {
                new Point(55.583583, 13.004281),
                new Point(55.583823, 13.004479),
                new Point(55.583792, 13.004522),
                new Point(55.583577, 13.004337)
            };
        }

        /// <summary>
        /// A small four-vertex shape, about 0.00018 by 0.00013.
        /// </summary>
        static Point[] getMalmoRed17()
        {
            return new Point[]
            {
                new Point(55.583151, 13.003967),
                new Point(55.583145, 13.004023),
                new Point(55.582969, 13.003903),
                new Point(55.582978, 13.003836)
            };
        }

        /// <summary>
        /// A four-vertex strip running from (55.581314, 13.002631) to (55.580856, 13.002318).
        /// </summary>
        static Point[] getMalmoRed18()
        {
            return new Point[]
            {
                new Point(55.581314, 13.002631),
                new Point(55.581302, 13.002709),
                new Point(55.580838, 13.002369),
                new Point(55.580856, 13.002318)
            };
        }

        /// <summary>
        /// Eight vertices tracing a thin, bent strip from about (55.6188, 12.989) to (55.6156,
        /// 12.991).
        /// </summary>
        static Point[] getMalmoRed19()
        {
            return new Point[]
            {
                new Point(55.618444, 12.989114),
                new Point(55.618828, 12.988958),
                new Point(55.618880, 12.989232),
                new Point(55.618008, 12.990015),
                new Point(55.615588, 12.991103),
                new Point(55.615573, 12.991044),
                new Point(55.618049, 12.989920),
                new Point(55.618464, 12.989432)
            };
        }

        /// <summary>
        /// A thin four-vertex strip. Its two pairs of vertices each differ by less than 0.0001.
        /// </summary>
        static Point[] getMalmoRed20()
        {
            return new Point[]
            {
                new Point(55.614076, 12.990752),
                new Point(55.614094, 12.990811),
                new Point(55.613078, 12.991825),
                new Point(55.613063, 12.991750)
            };
        }

        /// <summary>
        /// Four vertices forming a strip from (55.611039, 12.993073) to (55.612445, 12.993872).
        /// </summary>
        static Point[] getMalmoRed21()
        {
            return new Point[]
            {
                new Point(55.611039, 12.993073),
                new Point(55.612445, 12.993872),
                new Point(55.612391, 12.994189),
                new Point(55.611015, 12.993368)
            };
        }

        /// <summary>
        /// A four-vertex strip with the second coordinate between 12.994634 and 12.994977. It is
        /// the last ordinary red shape added.
        /// </summary>
        static Point[] getMalmoRed22()
        {
            return new Point[]
            {
                new Point(55.610324, 12.994634),
                new Point(55.610337, 12.994757),
                new Point(55.609464, 12.994977),
                new Point(55.609458, 12.994854)
            };
        }

        #region ALL TIME MODIFIERS

        /// <summary>
        /// The first three vertices here are the first three of getMalmoWhite2. White2 comes later
        /// in the list, so this shape takes the points on that shared border.
        /// </summary>
        static Point[] getMalmoRedAllTime()
        {
            return new Point[]
            {
                new Point(55.609081, 12.997862),
                new Point(55.607972, 12.998462),
                new Point(55.608463, 13.000823),
                new Point(55.609487, 13.000243)
            };
        }

        /// <summary>
        /// Ten vertices that run along a shared border. (55.598493, 13.009599) and the last three
        /// vertices are vertices of getMalmoGreen5, (55.59448, 13.015856) and (55.592458,
        /// 13.019295) belong to getMalmoGreen6, and two more belong to getMalmoWhite7.
        /// </summary>
        static Point[] getMalmoRedAllTime2()
        {
            return new Point[]
            {
                new Point(55.598493, 13.009599),
                new Point(55.598396, 13.009376),
                new Point(55.596271, 13.012225),
                new Point(55.595801, 13.012858),
                new Point(55.595559, 13.013362),
                new Point(55.59448, 13.015856),
                new Point(55.592458, 13.019295),
                new Point(55.592649, 13.019491),
                new Point(55.59454, 13.016272),
                new Point(55.595844, 13.013311)
            };
        }

        /// <summary>
        /// The corners (55.595147, 12.997701) and (55.594771, 13.000115) are vertices of
        /// getMalmoRed2, and the other two are vertices of getMalmoWhite8. This small shape
        /// therefore sits between those two.
        /// </summary>
        static Point[] getMalmoRedAllTime3()
        {
            return new Point[]
            {
                new Point(55.595147, 12.997701),
                new Point(55.59451, 12.997758),
                new Point(55.594518, 13.000038),
                new Point(55.594771, 13.000115)
            };
        }

        /// <summary>
        /// All four vertices also appear as the last four of getMalmoWhite9, so this shape sits in
        /// a notch in that outline and wins the shared border because it is added earlier.
        /// </summary>
        static Point[] getMalmoRedAllTime4()
        {
            return new Point[]
            {
                new Point(55.592191, 13.000171),
                new Point(55.591885, 13.000149),
                new Point(55.591849, 13.001324),
                new Point(55.592152, 13.001314)
            };
        }

        #endregion






        /// <summary>
        /// These four corners are traced, in reverse, along getMalmoRed3's outline. Red3 comes
        /// first in the list, so points on their shared edges resolve to red.
        /// </summary>
        static Point[] getMalmoBlue()
        {
            return new Point[]
            {
                new Point(55.606736, 12.999071),
                new Point(55.605536, 12.999077),
                new Point(55.605599, 13.001432),
                new Point(55.60676, 13.001319)
            };
        }

        /// <summary>
        /// Six vertices, all of which appear in reverse in getMalmoRed5. The shape sits in that red
        /// outline.
        /// </summary>
        static Point[] getMalmoBlue2()
        {
            return new Point[]
            {
                new Point(55.607736, 13.004371),
                new Point(55.603663, 13.004698),
                new Point(55.604157, 13.008491),
                new Point(55.605527, 13.007922),
                new Point(55.606096, 13.006410),
                new Point(55.607799, 13.006249)
            };
        }


        /// <summary>
        /// Eight vertices, identical to the last eight of getMalmoRed2 but in reverse order.
        /// </summary>
        static Point[] getMalmoBlue3()
        {
            return new Point[]
            {
                new Point(55.599657, 12.997886),
                new Point(55.598605, 12.998036),
                new Point(55.598638, 12.998883),
                new Point(55.598902, 12.998900),
                new Point(55.598969, 12.999656),
                new Point(55.599066, 12.999634),
                new Point(55.599020, 12.998857),
                new Point(55.599706, 12.998793)
            };
        }

        /// <summary>
        /// Six vertices, identical to a six-vertex run of getMalmoRed2 in reverse order, so Red2
        /// runs around this shape.
        /// </summary>
        static Point[] getMalmoBlue4()
        {
            return new Point[]
            {
                new Point(55.599814, 13.001131),
                new Point(55.596753, 13.001222),
                new Point(55.596677, 13.002215),
                new Point(55.597759, 13.006045),
                new Point(55.598114, 13.006479),
                new Point(55.59992, 13.004993)
            };
        }

        /// <summary>
        /// A tiny four-vertex shape, about 0.00014 across in each coordinate, that shares no vertex
        /// with the other shapes shown.
        /// </summary>
        static Point[] getMalmoBlue5()
        {
            return new Point[]
            {
                new Point(55.608189, 12.995403),
                new Point(55.608115, 12.995132),
                new Point(55.608194, 12.995057),
                new Point(55.608256, 12.995328)
            };
        }


        /// <summary>
        /// Twenty-seven vertices, the longest Malmo outline. Its stretch from (55.596971,
        /// 12.995802) to (55.599311, 12.983721) is reused by getMalmoWhite, and its stretch from
        /// (55.595177, 12.994471) to (55.596183, 12.995866) is reused by getMalmoGreenSpecial.
        /// </summary>
        static Point[] getMalmoGreen()
        {
            return new Point[]
            {
                new Point(55.601451, 12.968851),
                new Point(55.597759, 12.970975),
                new Point(55.594098, 12.966115),
                new Point(55.593952, 12.967402),
                new Point(55.592940, 12.967703),
                new Point(55.592134, 12.969226),
                new Point(55.591309, 12.972842),
                new Point(55.590078, 12.979215),
                new Point(55.588120, 12.987519),
                new Point(55.589430, 12.985620),
                new Point(55.590709, 12.985588),
                new Point(55.591491, 12.986596),
                new Point(55.594583, 12.992873),
                new Point(55.595177, 12.994471),
                new Point(55.596032, 12.994525),
                new Point(55.596183, 12.995866),
                new Point(55.596971, 12.995802),
                new Point(55.596438, 12.99327),
                new Point(55.599481, 12.99092),
                new Point(55.599153, 12.988206),
                new Point(55.59722, 12.989332),
                new Point(55.596832, 12.986628),
                new Point(55.596529, 12.986618),
                new Point(55.596304, 12.983635),
                new Point(55.599311, 12.983721),
                new Point(55.603893, 12.981924),
                new Point(55.604851, 12.980229)
            };
        }

        /// <summary>
        /// Five vertices. Its first three are also vertices of getMalmoWhite2, which is added later
        /// and so loses points on the shared edges.
        /// </summary>
        static Point[] getMalmoGreen2()
        {
            return new Point[]
            {
                new Point(55.612002, 13.004867),
                new Point(55.611535, 13.005050),
                new Point(55.611766, 13.008494),
                new Point(55.611863, 13.010229),
                new Point(55.612423, 13.009999)
            };
        }

        /// <summary>
        /// Six vertices with the second coordinate between 13.028128 and 13.036399. None of them is
        /// shared with another shape shown.
        /// </summary>
        static Point[] getMalmoGreen3()
        {
            return new Point[]
            {
                new Point(55.605881, 13.030024),
                new Point(55.603481, 13.028128),
                new Point(55.601481, 13.036399),
                new Point(55.602942, 13.035842),
                new Point(55.604390, 13.034146),
                new Point(55.605427, 13.032119)
            };
        }

        /// <summary>
        /// Ten vertices. (55.604257, 13.022752) and (55.603372, 13.024051) are also vertices of
        /// getMalmoWhite4.
        /// </summary>
        static Point[] getMalmoGreen4()
        {
            return new Point[]
            {
                new Point(55.604257, 13.022752),
                new Point(55.602372, 13.018654),
                new Point(55.601511, 13.019759),
                new Point(55.602336, 13.021701),
                new Point(55.601784, 13.022495),
                new Point(55.600966, 13.025993),
                new Point(55.601148, 13.026100),
                new Point(55.601948, 13.022881),
                new Point(55.602505, 13.022076),
                new Point(55.603372, 13.024051)
            };
        }
        /// <summary>
        /// Fourteen vertices. Its first-listed stretch runs along four vertices of
        /// getMalmoRedAllTime2, which is added earlier and so takes the shared border.
        /// </summary>
        static Point[] getMalmoGreen5()
        {
            return new Point[]
            {
                new Point(55.599111, 13.008966),
                new Point(55.598493, 13.009599),
                new Point(55.595844, 13.013311),
                new Point(55.59454, 13.016272),
                new Point(55.592649, 13.019491),
                new Point(55.594674, 13.021207),
                new Point(55.596335, 13.022602),
                new Point(55.597844, 13.015972),
                new Point(55.600542, 13.020660),
                new Point(55.600711, 13.020349),
                new Point(55.598541, 13.016465),
                new Point(55.599341, 13.015510),
                new Point(55.598960, 13.014341),
                new Point(55.600245, 13.012506)
            };
        }

        /// <summary>
        /// Thirteen vertices. It shares a corner pair with getMalmoRedAllTime2, two vertices with
        /// getMalmoWhite7 and one with getMalmoWhite9.
        /// </summary>
        static Point[] getMalmoGreen6()
        {
            return new Point[]
            {
                new Point(55.59448, 13.015856),
                new Point(55.593552, 13.015274),
                new Point(55.593855, 13.012721),
                new Point(55.591976, 13.011766),
                new Point(55.590806, 13.011101),
                new Point(55.590054, 13.010307),
                new Point(55.588144, 13.009234),
                new Point(55.586816, 13.012410),
                new Point(55.586659, 13.012560),
                new Point(55.584421, 13.018579),
                new Point(55.585676, 13.018922),
                new Point(55.591558, 13.020714),
                new Point(55.592458, 13.019295)
            };
        }

        /// <summary>
        /// Eight vertices forming a thin strip. (55.594583, 12.992873) is a vertex of
        /// getMalmoGreen, and (55.592288, 12.997929) is one of getMalmoWhite8 and getMalmoWhite9.
        /// </summary>
        static Point[] getMalmoGreen7()
        {
            return new Point[]
            {
                new Point(55.594583, 12.992873),
                new Point(55.592218, 12.997443),
                new Point(55.591194, 12.997604),
                new Point(55.587195, 12.998830),
                new Point(55.587247, 12.999275),
                new Point(55.591482, 12.997966),
                new Point(55.592288, 12.997929),
                new Point(55.594724, 12.993252)
            };
        }

        /// <summary>
        /// Six vertices forming a thin strip from about (55.5852, 13.0035) to (55.5820, 13.0003).
        /// </summary>
        static Point[] getMalmoGreen8()
        {
            return new Point[]
            {
                new Point(55.585165, 13.003471),
                new Point(55.582669, 13.000758),
                new Point(55.582093, 13.000297),
                new Point(55.582008, 13.000651),
                new Point(55.582632, 13.001145),
                new Point(55.585076, 13.003784)
            };
        }


        /// <summary>
        /// A thin four-vertex strip, one of several small green shapes whose second coordinate is
        /// near 12.92.
        /// </summary>
        static Point[] getMalmoGreen9()
        {
            return new Point[]
            {
                new Point(55.589895, 12.918654),
                new Point(55.589932, 12.918574),
                new Point(55.590399, 12.919148),
                new Point(55.590371, 12.919223)
            };
        }

        /// <summary>
        /// A four-vertex strip from about (55.5905, 12.9197) to (55.5899, 12.9210).
        /// </summary>
        static Point[] getMalmoGreen10()
        {
            return new Point[]
            {
                new Point(55.590532, 12.919738),
                new Point(55.590487, 12.919673),
                new Point(55.589942, 12.920942),
                new Point(55.589979, 12.920996)
            };
        }

        /// <summary>
        /// Six vertices tracing a thin strip that bends at about (55.5909, 12.9226).
        /// </summary>
        static Point[] getMalmoGreen11()
        {
            return new Point[]
            {
                new Point(55.589928, 12.921829),
                new Point(55.589901, 12.921652),
                new Point(55.590912, 12.922613),
                new Point(55.592476, 12.924111),
                new Point(55.592425, 12.924266),
                new Point(55.590902, 12.922732)
                
            };
        }

        /// <summary>
        /// Six vertices forming a thin, hooked strip with the second coordinate between 12.923029
        /// and 12.924670.
        /// </summary>
        static Point[] getMalmoGreen12()
        {
            return new Point[]
            {
                new Point(55.589112, 12.923386),
                new Point(55.589180, 12.923029),
                new Point(55.590706, 12.924582),
                new Point(55.590674, 12.924670),
                new Point(55.589260, 12.923327),
                new Point(55.589216, 12.923463)
            };
        }

        /// <summary>
        /// Nine vertices tracing a thin zigzag strip from (55.591028, 12.929608) to about (55.5900,
        /// 12.9354).
        /// </summary>
        static Point[] getMalmoGreen13()
        {
            return new Point[]
            {
                new Point(55.591028, 12.929608),
                new Point(55.591109, 12.929648),
                new Point(55.590794, 12.931325),
                new Point(55.590846, 12.931360),
                new Point(55.590358, 12.933787),
                new Point(55.590308, 12.933752),
                new Point(55.589994, 12.935418),
                new Point(55.589962, 12.935399),
                new Point(55.590744, 12.931218)
            };
        }

        /// <summary>
        /// A thin four-vertex strip running from about (55.5942, 12.9311) to (55.5917, 12.9377).
        /// </summary>
        static Point[] getMalmoGreen14()
        {
            return new Point[]
            {
                new Point(55.594170, 12.931049),
                new Point(55.594293, 12.931184),
                new Point(55.591716, 12.937717),
                new Point(55.591656, 12.937481)
            };
        }

        /// <summary>
        /// Twelve vertices tracing a thin, cross-like outline around (55.5725, 12.9298).
        /// </summary>
        static Point[] getMalmoGreen15()
        {
            return new Point[]
            {
                new Point(55.572724, 12.927471),
                new Point(55.572624, 12.929769),
                new Point(55.573081, 12.929815),
                new Point(55.573084, 12.930027),
                new Point(55.572595, 12.929965),
                new Point(55.572462, 12.932425),
                new Point(55.572389, 12.932406),
                new Point(55.572494, 12.929970),
                new Point(55.571851, 12.929817),
                new Point(55.571823, 12.929587),
                new Point(55.572485, 12.929761),
                new Point(55.572607, 12.927621)
            };
        }

        /// <summary>
        /// A tiny four-vertex shape, about 0.00026 by 0.0001. It is smaller than two nudge steps in
        /// each direction.
        /// </summary>
        static Point[] getMalmoGreen16()
        {
            return new Point[]
            {
                new Point(55.572516, 12.932870),
                new Point(55.572777, 12.932926),
                new Point(55.572774, 12.932966),
                new Point(55.572532, 12.932926)
            };
        }

        /// <summary>
        /// Six vertices forming a thin strip that runs along the second coordinate from 12.932848
        /// to about 12.937.
        /// </summary>
        static Point[] getMalmoGreen17()
        {
            return new Point[]
            {
                new Point(55.572055, 12.932848),
                new Point(55.572095, 12.932878),
                new Point(55.571971, 12.936544),
                new Point(55.571817, 12.936998),
                new Point(55.571769, 12.936936),
                new Point(55.571896, 12.936526)
            };
        }

        /// <summary>
        /// Twelve vertices. The last three are close to vertices of other shapes without matching
        /// them exactly, so this shape shares no edge with its neighbours.
        /// </summary>
        static Point[] getMalmoGreen18()
        {
            return new Point[]
            {
                new Point(55.596196, 13.022921),
                new Point(55.595020, 13.028183),
                new Point(55.593972, 13.032872),
                new Point(55.590832, 13.031312),
                new Point(55.590753, 13.030937),
                new Point(55.584623, 13.028512),
                new Point(55.580518, 13.028931),
                new Point(55.584229, 13.019189),
                new Point(55.585387, 13.019006),
                new Point(55.591032, 13.020659),
                new Point(55.591438, 13.021335),
                new Point(55.592427, 13.019757)
            };
        }

        /// <summary>
        /// Seven vertices with the second coordinate between 13.007047 and 13.019353. It is the
        /// last of the 19 shapes that take the green strings.
        /// </summary>
        static Point[] getMalmoGreen19()
        {
            return new Point[]
            {
                new Point(55.586946, 13.011518),
                new Point(55.584149, 13.018785),
                new Point(55.581590, 13.019353),
                new Point(55.581954, 13.017197),
                new Point(55.580875, 13.015813),
                new Point(55.584316, 13.007047),
                new Point(55.585662, 13.009783)
            };
        }

        /// <summary>
        /// Five vertices, the first three taken from getMalmoGreen. The shape is added after all
        /// the green shapes, so it gives way to green on that shared edge.
        /// </summary>
        static Point[] getMalmoGreenSpecial()
        {
            return new Point[]
            {
                new Point(55.595177, 12.994471),
                new Point(55.596032, 12.994525),
                new Point(55.596183, 12.995866),
                new Point(55.596189, 12.996864),
                new Point(55.595371, 12.997207)
            };
        }

        /// <summary>
        /// Eleven vertices. The first nine repeat a stretch of getMalmoGreen, so this shape fills
        /// the space beside that part of the green outline.
        /// </summary>
        static Point[] getMalmoWhite()
        {
            return new Point[]
            {
               new Point(55.596971, 12.995802),
                new Point(55.596438, 12.99327),
                new Point(55.599481, 12.99092),
                new Point(55.599153, 12.988206),
                new Point(55.59722, 12.989332),
                new Point(55.596832, 12.986628),
                new Point(55.596529, 12.986618),
                new Point(55.596304, 12.983635),
                new Point(55.599311, 12.983721),
                new Point(55.600596, 12.995469),
                new Point(55.597086, 12.996177)
            };
        }

        /// <summary>
        /// Thirteen vertices. Three come from getMalmoRedAllTime and three from getMalmoGreen2.
        /// Both of those are added earlier, so they take the points on the shared borders.
        /// </summary>
        static Point[] getMalmoWhite2()
        {
            return new Point[]
            {
                new Point(55.609081, 12.997862),
                new Point(55.609487, 13.000243),
                new Point(55.608463, 13.000823),
                new Point(55.609636, 13.010594),
                new Point(55.609517, 13.012807),
                new Point(55.609554, 13.017130),
                new Point(55.611317, 13.008730),
                new Point(55.611766, 13.008494),
                new Point(55.611535, 13.005050),
                new Point(55.612002, 13.004867),
                new Point(55.611959, 13.002453),
                new Point(55.613335, 12.998795),
                new Point(55.612817, 12.996695)
            };
        }

        /// <summary>
        /// Seven vertices, most of them taken from getMalmoRed6. (55.608227, 13.021508) lies close
        /// to Red6's (55.608202, 13.021508) without matching it.
        /// </summary>
        static Point[] getMalmoWhite3()
        {
            return new Point[]
            {
                new Point(55.609517, 13.012807),
                new Point(55.608281, 13.01344),
                new Point(55.608275, 13.013815),
                new Point(55.607984, 13.01521),
                new Point(55.606754, 13.020381),
                new Point(55.608227, 13.021508),
                new Point(55.609554, 13.017130)
            };
        }

        /// <summary>
        /// Eleven vertices, six of them from getMalmoRed6 and two from getMalmoGreen4. The shape
        /// therefore sits between those two.
        /// </summary>
        static Point[] getMalmoWhite4()
        {
            return new Point[]
            {
                new Point(55.606972, 13.027237),
                new Point(55.606518, 13.026314),
                new Point(55.605596, 13.024533),
                new Point(55.604639, 13.026368),
                new Point(55.604481, 13.025939),
                new Point(55.605354, 13.024276),
                new Point(55.604257, 13.022752),
                new Point(55.603372, 13.024051),
                new Point(55.604287, 13.026121),
                new Point(55.603524, 13.027771),
                new Point(55.606078, 13.029530)
            };
        }

        /// <summary>
        /// Ten vertices. Six of them, from (55.604475, 13.022484) to (55.607978, 13.013965), come
        /// from getMalmoRed6.
        /// </summary>
        static Point[] getMalmoWhite5()
        {
            return new Point[]
            {
                new Point(55.607960, 13.013558),
                new Point(55.604924, 13.015382),
                new Point(55.601924, 13.006144),
                new Point(55.599329, 13.008687),
                new Point(55.602427, 13.018128),
                new Point(55.604475, 13.022484),
                new Point(55.605584, 13.023857),
                new Point(55.606499, 13.020306),
                new Point(55.607742, 13.015199),
                new Point(55.607978, 13.013965)
            };
        }

        /// <summary>
        /// Nine vertices. The first six come from getMalmoRed7 and the last three from
        /// getMalmoRed2, so this shape fills the gap between the two reds.
        /// </summary>
        static Point[] getMalmoWhite6()
        {
            return new Point[]
            {
                new Point(55.598111, 13.009395),
                new Point(55.596195, 13.008982),
                new Point(55.591091, 13.006348),
                new Point(55.590727, 13.005790),
                new Point(55.592770, 13.005586),
                new Point(55.594928, 13.004041),
                new Point(55.595789, 13.003247),
                new Point(55.596286, 13.006445),
                new Point(55.597559, 13.006209)
            };
        }

        /// <summary>
        /// Eleven vertices, shared with getMalmoRed7, getMalmoRedAllTime2 and getMalmoGreen6.
        /// </summary>
        static Point[] getMalmoWhite7()
        {
            return new Point[]
            {
                new Point(55.591477, 13.011478),
                new Point(55.591500, 13.011216),
                new Point(55.592073, 13.007547),
                new Point(55.596244, 13.009470),
                new Point(55.598035, 13.009725),
                new Point(55.598071, 13.009813),
                new Point(55.596271, 13.012225),
                new Point(55.595801, 13.012858),
                new Point(55.595517, 13.013467),
                new Point(55.593855, 13.012721),
                new Point(55.591976, 13.011766)
            };
        }

        /// <summary>
        /// Ten vertices, shared with getMalmoRedAllTime3, getMalmoRedAllTime4, getMalmoRed7,
        /// getMalmoRed2 and getMalmoGreen7. This shape fills the space they enclose.
        /// </summary>
        static Point[] getMalmoWhite8()
        {
            return new Point[]
            {
                new Point(55.594510, 12.997758),
                new Point(55.592288, 12.997929),
                new Point(55.592191, 13.000171),
                new Point(55.592152, 13.001314),
                new Point(55.592703, 13.005321),
                new Point(55.593886, 13.004425),
                new Point(55.594818, 13.003610),
                new Point(55.594668, 13.003011),
                new Point(55.594771, 13.000115),
                new Point(55.594518, 13.000038)
            };
        }

        /// <summary>
        /// Twenty-one vertices. The last four are getMalmoRedAllTime4's corners, and the stretch
        /// with first coordinates from 55.590415 to 55.592703 is shared with getMalmoRed7. As the
        /// last Malmo entry, it matches only points that no other shape claims.
        /// </summary>
        static Point[] getMalmoWhite9()
        {
            return new Point[]
            {
                new Point(55.592288, 12.997929),
                new Point(55.591145, 13.000104),
                new Point(55.589151, 13.005500),
                new Point(55.586725, 13.005930),
                new Point(55.586659, 13.004707),
                new Point(55.586064, 13.004739),
                new Point(55.585355, 13.004074),
                new Point(55.584506, 13.006820),
                new Point(55.585943, 13.009652),
                new Point(55.587083, 13.011144),
                new Point(55.587932, 13.009030),
                new Point(55.590054, 13.010307),
                new Point(55.590698, 13.010740),
                new Point(55.591414, 13.007108),
                new Point(55.590415, 13.006018),
                new Point(55.590494, 13.005530),
                new Point(55.592703, 13.005321),
                new Point(55.592152, 13.001314),
                new Point(55.591849, 13.001324),
                new Point(55.591885, 13.000149),
                new Point(55.592191, 13.000171)
            };
        }





        /// <summary>
        /// Fourteen vertices. The stretches around (55.18045, 14.6365) and (63.1770, 14.6353) are
        /// outlines of getOstersundBlue and getOstersundBlue2, and the first and sixth vertices
        /// begin getOstersundYellow.
        /// </summary>
        static Point[] getOstersundOrange()
        {
            return new Point[]
            {
                new Point(63.180560, 14.639845),
                new Point(63.180504, 14.638035),
                new Point(63.180032, 14.638089),
                new Point(63.179976, 14.636544),
                new Point(63.180458, 14.636479),
                new Point(63.180313, 14.631541),
                new Point(63.176956, 14.631893),
                new Point(63.177019, 14.635299),
                new Point(63.176370, 14.635406),
                new Point(63.176254, 14.632016),
                new Point(63.174717, 14.632308),
                new Point(63.173680, 14.632984),
                new Point(63.171966, 14.635624),
                new Point(63.172150, 14.641396)
            };
        }

        /// <summary>
        /// A four-vertex shape whose corners (63.176956, 14.631893) and (63.176254, 14.632016) are
        /// vertices of getOstersundOrange.
        /// </summary>
        static Point[] getOstersundOrange2()
        {
            return new Point[]
            {
                new Point(63.176956, 14.631893),
                new Point(63.176992, 14.633802),
                new Point(63.176319, 14.633926),
                new Point(63.176254, 14.632016)
            };
        }

        static Point[] getOstersundYellow()
        {
            
            // Four vertices. The first two are the first and sixth vertices of getOstersundOrange,
            // so this shape lies along that edge of the orange outline.
            return new Point[]
            {
                new Point(63.18056, 14.639845),
                new Point(63.180313, 14.631541),
                new Point(63.182012, 14.631402),
                new Point(63.182249, 14.639567),
            };
        }

        static Point[] getOstersundYellow2()
        {
            // Eight vertices. The four in the middle match four of getOstersundGreen's vertices,
            // so the two shapes share that border.
            return new Point[]
            {
                new Point(63.182193, 14.639929),
                new Point(63.174189, 14.641366),
                new Point(63.174269, 14.643548),
                new Point(63.175905, 14.643288),
                new Point(63.175978, 14.645501),
                new Point(63.176167, 14.645490),
                new Point(63.176082, 14.643267),
                new Point(63.182272, 14.642255)
            };
        }

        static Point[] getOstersundGreen()
        {
            // Eight vertices. Green comes after the yellow shapes in the list, so the stretch it
            // shares with getOstersundYellow2 resolves to yellow.
            return new Point[]
            {
                new Point(63.182354, 14.642255),
                new Point(63.176082, 14.643267),
                new Point(63.176167, 14.645490),
                new Point(63.175978, 14.645501),
                new Point(63.175905, 14.643288),
                new Point(63.175365, 14.643369),
                new Point(63.175452, 14.645659),
                new Point(63.182389, 14.644538)
            };
        }

        /// <summary>
        /// A four-vertex shape that shares no vertex with the other Ostersund shapes shown.
        /// </summary>
        static Point[] getOstersundGreen2()
        {
            return new Point[]
            {
                new Point(63.179088, 14.631002),
                new Point(63.179054, 14.630305),
                new Point(63.176179, 14.630707),
                new Point(63.176200, 14.631705)
            };
        }

        static Point[] getOstersundGreen3()
        {
            // Five vertices, and none of them is shared with another Ostersund shape.
            return new Point[]
            {
                new Point(63.175419, 14.631244),
                new Point(63.175331, 14.630825),
                new Point(63.174990, 14.630428),
                new Point(63.174092, 14.630546),
                new Point(63.174191, 14.631383)
            };
        }

        static Point[] getOstersundBlue()
        {
            // These four vertices match four of getOstersundOrange's vertices in reverse order, so
            // the shape sits in a notch of the orange outline.
            return new Point[]
            {
                new Point(63.180458, 14.636479),
                new Point(63.179976, 14.636544),
                new Point(63.180032, 14.638089),
                new Point(63.180504, 14.638035)
            };
        }


        static Point[] getOstersundBlue2()
        {
            // Four vertices. (63.177019, 14.635299) and (63.176370, 14.635406) are shared with
            // getOstersundOrange, and (63.176992, 14.633802) with getOstersundOrange2.
            return new Point[]
            {
                new Point(63.176992, 14.633802),
                new Point(63.176310, 14.633926),
                new Point(63.176370, 14.635406),
                new Point(63.177019, 14.635299)
            };
        }




        static Point[] getVaxjoBlue()
        {
            // Ten vertices. This is the only shape given the first string pair in getVaxjoPoints,
            // and it is tested before every green shape.
            return new Point[]
            {
                new Point(56.881883, 14.800217),
                new Point(56.879128, 14.799255),
                new Point(56.878993, 14.798031),
                new Point(56.878389, 14.797903),
                new Point(56.878073, 14.803385),
                new Point(56.876906, 14.803428),
                new Point(56.876730, 14.806700),
                new Point(56.876431, 14.809780),
                new Point(56.876912, 14.810734),
                new Point(56.881110, 14.811700)
            };
        }

        static Point[] getVaxjoGreen()
        {
            // Fifteen vertices whose outline steps back and forth. Several of them lie close to
            // getVaxjoBlue's western vertices without matching exactly.
            return new Point[]
            {
                new Point(56.882036, 14.796755),
                new Point(56.879497, 14.796218),
                new Point(56.878448, 14.796476),
                new Point(56.877715, 14.796165),
                new Point(56.877727, 14.795735),
                new Point(56.877311, 14.795778),
                new Point(56.877264, 14.794673),
                new Point(56.876654, 14.794727),
                new Point(56.876678, 14.798825),
                new Point(56.878313, 14.799029),
                new Point(56.878325, 14.797881),
                new Point(56.879111, 14.798010),
                new Point(56.879275, 14.799040),
                new Point(56.881326, 14.799855),
                new Point(56.881913, 14.799877)
            };
        }

        static Point[] getVaxjoGreen2()
        {
            // Five vertices, with the second coordinate running from 14.800199 to 14.811915.
            return new Point[]
            {
                new Point(56.884486, 14.800617),
                new Point(56.882053, 14.800199),
                new Point(56.881274, 14.811700),
                new Point(56.882047, 14.811915),
                new Point(56.882651, 14.804469)
            };
        }

        static Point[] getVaxjoGreen3()
        {
            // A four-vertex shape spanning about 0.001 in each coordinate.
            return new Point[]
            {
                new Point(56.883724, 14.811499),
                new Point(56.882792, 14.811456),
                new Point(56.882748, 14.811837),
                new Point(56.883718, 14.812143)
            };
        }

        static Point[] getVaxjoGreen4()
        {
            // Five vertices. Its corners lie close to getVaxjoBlue's southern vertices without
            // sharing any of them.
            return new Point[]
            {
                new Point(56.881086, 14.812033),
                new Point(56.876906, 14.811003),
                new Point(56.876642, 14.814811),
                new Point(56.877545, 14.814339),
                new Point(56.880928, 14.815337)
            };
        }

        static Point[] getVaxjoGreen5()
        {
            // Sixteen vertices with a stepped outline. It is the last Vaxjo entry, so it only
            // matches points that no earlier Vaxjo shape contains.
            return new Point[]
            {
                new Point(56.875734, 14.802784),
                new Point(56.874719, 14.802613),
                new Point(56.874714, 14.802945),
                new Point(56.873289, 14.802591),
                new Point(56.873154, 14.804479),
                new Point(56.871800, 14.804136),
                new Point(56.871800, 14.804469),
                new Point(56.873242, 14.804866),
                new Point(56.873122, 14.806794),
                new Point(56.873292, 14.806783),
                new Point(56.873107, 14.808688),
                new Point(56.875259, 14.809275),
                new Point(56.876279, 14.810016),
                new Point(56.876355, 14.808610),
                new Point(56.876056, 14.806668),
                new Point(56.875452, 14.806389)
            };
        }
    }


}
