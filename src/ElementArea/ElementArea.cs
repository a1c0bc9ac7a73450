/*
 * Computes three areas for a cast unit assembly in the Tekla Structures model: a gross area from
 * the bounding box of its large wall parts, an openings area, and a shadow area equal to gross
 * minus openings. Each public method first gathers the main part, secondaries whose AREA report
 * property exceeds 1,000,000, and qualifying sub-assembly walls, always with the main part first.
 * It then works in that part's local coordinate system, set on the model's work plane handler and
 * restored in finally blocks. Edge notches come from unioning slice outlines taken at five depths
 * and comparing the union with the bounding rectangle. Inner openings come from holes in a
 * mid-depth slice that pass through every hit part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Model = Tekla.Structures.Model;
using Geom3d = Tekla.Structures.Geometry3d;
using Solid = Tekla.Structures.Model.Solid;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;
using AllaDex.PolyBoolean;
using AllaDex.PolyBoolean.c20;
using System.Linq;

namespace ElementArea
{
	/// <summary>
	/// This class calculates the opening area, gross area and shadow area of cast units
	/// </summary>
	public class ElementArea
	{
		#region Public fields

		public static readonly string GROSS_AREA_UDA_NAME = "GROSS_AREA";
		public static readonly string OPENINGS_AREA_UDA_NAME = "OPENINGS_AREA";
		public static readonly string SHADOW_AREA_UDA_NAME = "SHADOW_AREA";

		#endregion


		// Private area data types
		#region Private classes

		private class Opening
		{
			/// <summary>
			/// Area in square millimetres; an ON_EDGE entry after the first one in a list keeps its
			/// default 0 so a notch total is counted once.
			/// </summary>
			public double Area;
			public OpeningTypeEnum Type;

			public Opening()
			{
			}
		}

		private class BoundingBox
		{
			public double MinX;
			public double MaxX;
			public double MinY;
			public double MaxY;

			public BoundingBox()
			{
			}
		}

		private enum OpeningTypeEnum
		{
			ON_EDGE,
			INSIDE,
		}
		
		#endregion

		#region Private fields

		Assembly _castUnit = new Assembly();
		/// <summary>
		/// Stays null when the cast unit's main object is not a Part; the slicing, bounding-box and
		/// drawing methods take their coordinate system from it.
		/// </summary>
		Tekla.Structures.Model.Part _mainPart = null;

		/// <summary>
		/// Model connection whose work plane handler is switched to part coordinates and back
		/// around each geometric query.
		/// </summary>
		Model.Model _tsModel = new Model.Model();

		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="castUnit">Casting unit</param>
		public ElementArea(Assembly castUnit)
		{
			_castUnit = castUnit;
			// The cast unit must have a Part as main part, because the area methods call members
			// on this field.
			_mainPart = _castUnit.GetMainPart() as Part;
		}
		#endregion

		#region Public methods for calculating and setting areas
		/// <summary>
		/// Calculates the area of all openings (windows and doors) in element loaded to constructor 
		/// of ElementArea.
		/// </summary>
		/// <returns>Area in square millimeters</returns>
		public double OpeningsArea()
		{
			double openingArea = 0.0;
			List<Opening> openings = new List<Opening>();

			// The main part goes in at index 0 because GetBoundingBoxOfWalls and
			// GetInnerLoopsOfLargeFace take their coordinate system from the first member.
			ArrayList partsToCut = new ArrayList();
			partsToCut.Add(_mainPart);
			partsToCut.AddRange(GetLargeSecondaries(_castUnit));
			partsToCut.AddRange(GetSubAssemblyWalls(_castUnit));

			// Get outer loop of main face and notches in edges first
			GetOpenings(partsToCut, ref openings);

			// Sums edge and inner openings alike; edge openings other than the first contribute 0,
			// since the whole notch area sits on the first one.
			for (int i = 0; i < openings.Count; i++)
				openingArea += openings[i].Area;

			return openingArea;
		}

		/// <summary>
		/// Calculates the gross area of the whole element 
		/// </summary>
		/// <returns>Area in square millimeters</returns>
		public double GrossArea()
		{
			BoundingBox bBox = new BoundingBox();
			double cornerWidthX = 0.0;
			double cornerWidthY = 0.0;

			ArrayList partsToCut = new ArrayList();
			partsToCut.Add(_mainPart);
			partsToCut.AddRange(GetLargeSecondaries(_castUnit));
			partsToCut.AddRange(GetSubAssemblyWalls(_castUnit));

			GetBoundingBoxOfWalls(partsToCut, ref bBox, ref cornerWidthX, ref cornerWidthY);

			// The bounding box is widened by the corner width. Example: box X 0..6000, Y 0..3000,
			// cornerWidthX 200 gives (6000+200)*3000 = 18,600,000; cornerWidthY stays 0 because
			// GetBoundingBoxOfWalls only assigns cornerWidthX.
			return Math.Abs((bBox.MaxX - bBox.MinX + cornerWidthX) *
				(bBox.MaxY - bBox.MinY + cornerWidthY));
		}

		/// <summary>
		/// Calculates the shadow area of the whole element
		/// </summary>
		/// <returns>Shadow area in square millimeters</returns>
		public double ShadowArea()
		{
			double grossArea = 0.0;
			double openingArea = 0.0;

			// Both locals start at 0.0, so both areas are computed afresh on every call, each
			// collecting the parts again.
			if (grossArea < 10)
				grossArea = this.GrossArea();    
			if (openingArea < 10)
				openingArea = this.OpeningsArea();

			return grossArea - openingArea;
		}

		/// <summary>
		/// Same bounding box as GrossArea but without corner widths; GetOuterEdgeOpenings subtracts
		/// the unioned outline from this plain rectangle to get the notch area.
		/// </summary>
		private double GrossAreaWithoutPIELI()
		{
			BoundingBox bBox = new BoundingBox();
			double cornerWidthX = 0.0;
			double cornerWidthY = 0.0;

			ArrayList partsToCut = new ArrayList();
			partsToCut.Add(_mainPart);
			partsToCut.AddRange(GetLargeSecondaries(_castUnit));
			partsToCut.AddRange(GetSubAssemblyWalls(_castUnit));

			GetBoundingBoxOfWalls(partsToCut, ref bBox, ref cornerWidthX, ref cornerWidthY);

			return Math.Abs((bBox.MaxX - bBox.MinX) *
				(bBox.MaxY - bBox.MinY));
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Edge openings must be found first, because GetInnerLoopsOfLargeFace discards holes that
		/// match an edge opening polygon.
		/// </summary>
		private void GetOpenings(ArrayList aMembers, ref List<Opening> aOpenings)
		{
			ArrayList aaEdgeOpenings = new ArrayList();
			ArrayList innerLoops = new ArrayList();

			// Get openings on the outer edges
			GetOuterEdgeOpenings(aMembers, ref aaEdgeOpenings, ref aOpenings);

			// Get inner loops that are not edge openings
			GetInnerLoopsOfLargeFace(aMembers, aaEdgeOpenings, ref innerLoops);

			// Get cut openings in middle of element wall
			GetInnerOpenings(innerLoops, ref aOpenings);
		}

		/// <summary>
		/// Slices every part at 10, 25, 50, 75 and 90 percent of its local Z extent and ORs all
		/// slice polygons into one region. A failed slice or boolean step is skipped with continue,
		/// so the union is built from whatever slices succeed. The first successful slice seeds the
		/// region.
		/// </summary>
		private void GetOuterEdgeOpenings(ArrayList aMembers, ref ArrayList aaEdgeOpenings, ref List<Opening> aOpenings)
		{
			MyRegion cornerPoints = null;

			for(int i = 0; i < aMembers.Count; i++)
			{
				Part part = aMembers[i] as Part;
				double notch = 0.1;

				for(int j = 0; j < 5; j++)
				{
					if(j == 1) notch = 0.25;
					else if(j == 2) notch = 0.5;
					else if(j == 3) notch = 0.75;
					else if(j == 4) notch = 0.9;

					ArrayList polygon = new ArrayList();

					try
					{
						GetPartPolygonToArray(part, ref polygon, notch);
					}
					catch
					{
						continue;
					}

					if(cornerPoints != null)
					{
						try
						{
							cornerPoints = ComputeBoolean(polygon, cornerPoints, Operation.OR);
						}
						catch
						{
							continue;
						}
					}
					else
					{
						cornerPoints = CreateRegion(polygon);
					}
				}

			}

			ArrayList openingPolygon = GetPointsFromRegion(cornerPoints);
			double grossArea = this.CalculatePolygonArea(openingPolygon);
			// Notch area is the plain rectangle minus the unioned outline. Example: rectangle
			// 6000*3000 = 18,000,000 and outline 17,400,000 give 600,000.
			double notchArea = this.GrossAreaWithoutPIELI() - grossArea;

			GetEdgeOpenings(openingPolygon, ref aaEdgeOpenings);
			
			for(int i = 0; i < aaEdgeOpenings.Count; i++)
			{
				Opening newOpening = new Opening();
				newOpening.Type = OpeningTypeEnum.ON_EDGE;
				// Only the first edge opening gets the notch area; the list length still records
				// how many edge openings were found.
				if (i == 0) newOpening.Area = notchArea;

				aOpenings.Add(newOpening);
			}
		}

		/// <summary>
		/// Draws a closed polygon as line segments in the main part's coordinate system, raised by
		/// z, with each vertex labelled by its index; the previous work plane is restored
		/// afterwards.
		/// </summary>
		private void DrawPolygonToModel(ArrayList polygon, Model.UI.Color color, double z)
		{
			Tekla.Structures.Model.WorkPlaneHandler wph = _tsModel.GetWorkPlaneHandler();
			//Read current work plane
			Tekla.Structures.Model.TransformationPlane tp = wph.GetCurrentTransformationPlane();
			//Read the CoordinateSystem of a model object
			Tekla.Structures.Geometry3d.CoordinateSystem tpg = _mainPart.GetCoordinateSystem();
			//Set work plane with transformation plane
			wph.SetCurrentTransformationPlane(new TransformationPlane(tpg));

			Tekla.Structures.Model.UI.GraphicsDrawer drawer = new Tekla.Structures.Model.UI.GraphicsDrawer();
			//Draw line
			for(int i = 0; i < polygon.Count; i++)
			{
				Geom3d.Point startPoint = new Geom3d.Point((polygon[i] as Geom3d.Point).X, (polygon[i] as Geom3d.Point).Y, (polygon[i] as Geom3d.Point).Z + z);
				// Wraps to vertex 0 so the last segment closes the loop.
				int index = (i + 1) < polygon.Count ? (i + 1) : 0;

				Geom3d.Point endPoint = new Geom3d.Point((polygon[index] as Geom3d.Point).X, (polygon[index] as Geom3d.Point).Y, (polygon[index] as Geom3d.Point).Z + z);
				drawer.DrawLineSegment(startPoint, endPoint, color);
				drawer.DrawText(startPoint, i.ToString(), color);
			}

			//Set back to default
			wph.SetCurrentTransformationPlane(tp);
		}

		private void DrawPolygonsToModel(ArrayList polygons, Model.UI.Color color, double z)
		{
			foreach(ArrayList polygon in polygons)
			{
				DrawPolygonToModel(polygon, color, z);
			}
		}

		/// <summary>
		/// Flattens every contour of every polygon of the region into one point list, with Z left
		/// at the two-coordinate constructor's default. Points within 1 mm are merged and collinear
		/// points dropped, leaving only corner vertices for the edge-opening walk.
		/// </summary>
		private ArrayList GetPointsFromRegion(MyRegion region)
		{
			ArrayList points = new ArrayList();

			foreach (MyPolygon polygon in region.Polygons)
			{
				foreach (MyContour contour in polygon)
				{
					foreach (MyVertex vertex in contour)
					{
						points.Add(new Geom3d.Point(Convert.ToDouble(vertex.x), Convert.ToDouble(vertex.y)));
					}
				}
			}

			RemoveDuplicates(ref points);
			RemovePointsOnLine(ref points);

			return points;
		}

		/// <summary>
		/// Each input polygon becomes its own polygon with a single contour; coordinates are
		/// converted to decimal for the boolean library and Z is dropped.
		/// </summary>
		private static MyRegion CreateRegion(ArrayList polygons)
		{
			RegionBuilder rb = new RegionBuilder(null);
			rb.CreateNewRegion();

			foreach (ArrayList aPolygon in polygons)
			{
				rb.AddNewPolygon();
				rb.AddNewContour();

				foreach (Geom3d.Point p in aPolygon)
				{
					rb.AddVertex(new MyVertex(Convert.ToDecimal(p.X), Convert.ToDecimal(p.Y)));
				}
			}

			return rb.Region;
		}

		private MyRegion ComputeBoolean(ArrayList newPolygons, MyRegion area2, Operation operation)
		{
		    // The new polygons form the first operand and the accumulated region the second.
		    MyRegion region2 = CreateRegion(newPolygons);

		    BooleanFactory factory = new BooleanFactory(region2, area2);

		    MyRegion result = (MyRegion)factory.CalculateResult(operation, false);

			return result;
		}

		/// <summary>
		/// Slices the fitted solid with a plane parallel to the local XY plane at relativeDepth of
		/// its Z extent. Example: Z from 0 to 200 with relativeDepth 0.25 puts the plane at Z = 50.
		/// Only the first polygon of each face intersection is kept, and polygons with fewer than
		/// three points are dropped. The work plane is restored even when the solid query throws,
		/// which the caller catches.
		/// </summary>
		private void GetPartPolygonToArray(Part part, ref ArrayList partPolygons, double relativeDepth)
		{
			Model.WorkPlaneHandler wph = _tsModel.GetWorkPlaneHandler();
			//Read current work plane
			Model.TransformationPlane tp = wph.GetCurrentTransformationPlane();
			//Read the CoordinateSystem of a model object
			Tekla.Structures.Geometry3d.CoordinateSystem tpg = _mainPart.GetCoordinateSystem();
			//Set work plane with transformation plane
			wph.SetCurrentTransformationPlane(new Model.TransformationPlane(tpg));

			try
			{
				Solid solid = part.GetSolid(Solid.SolidCreationTypeEnum.FITTED);
				double depth = (solid.MaximumPoint.Z - solid.MinimumPoint.Z) * relativeDepth;

				// Three corners of the solid's box at the slice height define the cutting plane.
				Geom3d.Point p1 = new Geom3d.Point(solid.MinimumPoint.X, solid.MinimumPoint.Y, solid.MinimumPoint.Z + depth);
				Geom3d.Point p2 = new Geom3d.Point(solid.MinimumPoint.X, solid.MaximumPoint.Y, solid.MinimumPoint.Z + depth);
				Geom3d.Point p3 = new Geom3d.Point(solid.MaximumPoint.X, solid.MaximumPoint.Y, solid.MinimumPoint.Z + depth);

				IEnumerator ie = solid.IntersectAllFaces(p1, p2, p3);
			
				while(ie.MoveNext())
				{
					ArrayList intersections = ie.Current as ArrayList;
					if (intersections.Count > 0)
					{			
						ArrayList aPolygon = intersections[0] as ArrayList;

						ArrayList polygon = new ArrayList();
						foreach(Geom3d.Point p in aPolygon)
						{
							polygon.Add(p);
						}
						if(polygon.Count >= 3)
						{
							partPolygons.Add(polygon);
						}
					}
				}
			}
			finally
			{
				wph.SetCurrentTransformationPlane(tp);
			}
		}

		/// <summary>
		/// Walks the outline once around, visiting index Count so the closing edge from the last
		/// vertex back to the first is checked. A run of vertices away from the bounding-box sides
		/// starts a polygon at the preceding vertex and is closed by the next vertex back on a
		/// side; a three-point run gets a guessed fourth corner. Example of the skew case: a
		/// chamfer from (0,2800) to (200,3000) has both ends on sides and differs by more than 10
		/// in X and Y, so it yields the triangle (0,2800),(200,3000),(0,3000).
		/// </summary>
		private void GetEdgeOpenings(ArrayList loopPoints, ref ArrayList aaEdgeOpenings)
		{
			ArrayList polygon = null;
			bool isFirstCornerPoint = false;

			for(int i = 0; i <= loopPoints.Count; i++)
			{
				int i1 = i > 0 ? i - 1: loopPoints.Count - 1;
				int i2 = i < loopPoints.Count ? i : 0;
				
				Geom3d.Point cornerPoint1 = loopPoints[i1] as Geom3d.Point;
				Geom3d.Point cornerPoint = loopPoints[i2] as Geom3d.Point;

				bool isOnEdge = this.OnEdge(loopPoints, cornerPoint);

				if(isOnEdge == false)
				{
					if(isFirstCornerPoint == false)
					{
						polygon = new ArrayList();
						polygon.Add(cornerPoint1);
						polygon.Add(cornerPoint);
						isFirstCornerPoint = true;
					}
					else
					{
						polygon.Add(cornerPoint);
					}
				}
				else if(isFirstCornerPoint == true)
				{
					polygon.Add(cornerPoint);

					if(polygon.Count == 3)
						GuessLastRectanglePoint(ref polygon);
					RemovePointsOnLine(ref polygon);
					aaEdgeOpenings.Add(polygon);

					isFirstCornerPoint = false;
				}
				else if(IsSkewEdge(cornerPoint1, cornerPoint))
				{
					polygon = new ArrayList();
					polygon.Add(cornerPoint1);
					polygon.Add(cornerPoint);
					GuessLastRectanglePoint(ref polygon);

					aaEdgeOpenings.Add(polygon);
				}
			}
		}

		/// <summary>
		/// An edge counts as skew only when it moves more than 10 mm in both X and Y; (0,0) to
		/// (5,300) is not skew.
		/// </summary>
		private bool IsSkewEdge(Geom3d.Point point1, Geom3d.Point point2)
		{
			bool isSkew = false;
			double mmDifference = 10.0;

			if(Math.Abs(point1.X - point2.X) > mmDifference &&
				Math.Abs(point1.Y - point2.Y) > mmDifference)
				isSkew = true;

			return isSkew;
		}

		/// <summary>
		/// Keeps a vertex only if the cross product of its unit incoming and outgoing directions is
		/// longer than 0.001, that is, the path turns there. Example: in (0,0),(500,0),(1000,0) the
		/// middle point is dropped. A full reversal also gives a zero cross product and is dropped.
		/// </summary>
		private void RemovePointsOnLine(ref ArrayList openingPoints)
		{			
			ArrayList aNewPoints = new ArrayList();

			for(int i = 0; i < openingPoints.Count; i++ )
			{
				int i1 = (i > 0)? i-1 : openingPoints.Count - 1;
				int i3 = ((i+1) < openingPoints.Count)? i+1 : 0;

				Geom3d.Point p1 = openingPoints[i1] as Geom3d.Point;
				Geom3d.Point p2 = openingPoints[i] as Geom3d.Point;
				Geom3d.Point p3 = openingPoints[i3] as Geom3d.Point;

				Geom3d.Vector v1 = new Geom3d.Vector(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
				Geom3d.Vector v2 = new Geom3d.Vector(p3.X - p2.X, p3.Y - p2.Y, p3.Z - p2.Z);

				v1.Normalize();
				v2.Normalize();

				Geom3d.Vector v = v2.Cross(v1);
				
				double l = Math.Sqrt(v.Dot(v));
				
				if(l > 0.001)
					aNewPoints.Add(openingPoints[i]);

			}

			// The list is replaced rather than edited in place, so every vertex is judged against
			// its original neighbours.
			openingPoints = aNewPoints;
		}

		/// <summary>
		/// Keeps the first point of any group lying within 1 mm on all three axes, whether or not
		/// the points are adjacent.
		/// </summary>
		private void RemoveDuplicates(ref ArrayList openingPoints)
		{
			for(int i = 0; i < openingPoints.Count - 1; i++)
			{
				int j = i + 1;

				for( ; j < openingPoints.Count; j++)
				{
					double mmDifference = 1.0;
					Geom3d.Point point1 = openingPoints[i] as Geom3d.Point;
					Geom3d.Point point2 = openingPoints[j] as Geom3d.Point;

					if(Math.Abs(point1.X - point2.X) < mmDifference &&
						Math.Abs(point1.Y - point2.Y) < mmDifference &&
						Math.Abs(point1.Z - point2.Z) < mmDifference)
					{
						openingPoints.RemoveAt(j);
						// Stepping j back makes up for RemoveAt shifting the next point into slot
						// j.
						j--;
					}
				}

			}
		}

		/// <summary>
		/// With three points it adds point0 + (point2 - point1), completing a parallelogram:
		/// (0,0),(0,500),(300,500) gains (300,0). With two points it adds (X of the first, Y and Z
		/// of the second). Any other count leaves the list as it is.
		/// </summary>
		private void GuessLastRectanglePoint(ref ArrayList cornerPoints)
		{
			if(cornerPoints.Count == 3)
			{
				Geom3d.Point oldPoint = new Geom3d.Point((cornerPoints[0] as Geom3d.Point).X, (cornerPoints[0] as Geom3d.Point).Y, (cornerPoints[0] as Geom3d.Point).Z);

				Geom3d.Point bigVertex = new Geom3d.Point((cornerPoints[1] as Geom3d.Point).X, (cornerPoints[1] as Geom3d.Point).Y, (cornerPoints[1] as Geom3d.Point).Z);
				Geom3d.Point point = new Geom3d.Point((cornerPoints[2] as Geom3d.Point).X, (cornerPoints[2] as Geom3d.Point).Y, (cornerPoints[2] as Geom3d.Point).Z);
				
				Geom3d.Vector v = new Geom3d.Vector(point.X - bigVertex.X, point.Y - bigVertex.Y, point.Z - bigVertex.Z);
				oldPoint.Translate(v.X, v.Y, v.Z);
				
				cornerPoints.Add(oldPoint);
			}
			else if(cornerPoints.Count == 2)
			{
				Geom3d.Point newPoint = new Geom3d.Point((cornerPoints[0] as Geom3d.Point).X, (cornerPoints[1] as Geom3d.Point).Y, (cornerPoints[1] as Geom3d.Point).Z);
				cornerPoints.Add(newPoint);
			}
		}

		/// <summary>
		/// Tests only coordinates against the polygon's bounding box, so a vertex counts as on the
		/// edge when its X or Y lies within 10 mm of any box side, wherever it is along that side.
		/// </summary>
		private bool OnEdge(ArrayList polygon, Geom3d.Point point)
		{
			double mmDifference = 10.0;
			double minX = 1e6, maxX = -1e6;
			double minY = 1e6, maxY = -1e6;

			foreach(Geom3d.Point p in polygon)
			{
				if(p.X > maxX)
					maxX = p.X;
				if(p.Y > maxY)
					maxY = p.Y;
				if(p.X < minX)
					minX = p.X;
				if(p.Y < minY)
					minY = p.Y;
			}

			return (Math.Abs(point.X - minX) < mmDifference ||
				Math.Abs(point.X - maxX) < mmDifference ||
				Math.Abs(point.Y - minY) < mmDifference ||
				Math.Abs(point.Y - maxY) < mmDifference);
		}

		private void GetInnerOpenings(ArrayList aInnerLoops, ref List<Opening> aOpenings)
		{
			for(int i = 0; i < aInnerLoops.Count; i++)
			{
				ArrayList aPoints = aInnerLoops[i] as ArrayList;
				Opening newOpening = new Opening();
				newOpening.Area = CalculatePolygonArea(aPoints);
				newOpening.Type = OpeningTypeEnum.INSIDE;

				// Openings of 2500 mm² or less, such as a 50 x 50 hole, are ignored.
				if(newOpening.Area > 2500)
					aOpenings.Add(newOpening);
			}
		}

		/// <summary>
		/// Returns the 1e6 sentinel for an empty polygon.
		/// </summary>
		private double GetMinimumY(ArrayList polygon)
		{
			 double minY = 1e6;
			 
			 foreach(Geom3d.Point point in polygon)
			 {
				if(point.Y < minY)
					minY = point.Y;
			 }
			
			return minY;
		}

		/// <summary>
		/// Trapezoid form of the shoelace formula: each edge adds -dX times the mean of its shifted
		/// Y values, and the absolute value makes winding direction irrelevant. Shifting by -minY
		/// keeps the terms non-negative without changing a closed loop's total. Example: square
		/// (0,0),(10,0),(10,10),(0,10) gives only the top edge term, -(-10*20/2) = 100.
		/// </summary>
		private double CalculatePolygonArea(ArrayList polygon)
		{
			double area = 0.0;

			Geom3d.Point pointOld = null;
			Geom3d.Point pointNow = null;

			double offSet = -GetMinimumY(polygon);

			for(int i = 0; i <= polygon.Count; i++)
			{
				if(i < polygon.Count)
					pointNow = polygon[i] as Geom3d.Point;
				else
					pointNow = polygon[0] as Geom3d.Point;

				if(pointOld != (Geom3d.Point) null)
				{
					double y1 = pointOld.Y + offSet;
					double y2 = pointNow.Y + offSet;
					double dX = pointNow.X - pointOld.X;

					area = area - (dX * (y1 + y2) / 2.0);
				}

				pointOld = pointNow;
			}

			return Math.Abs(area);
		}

		/// <summary>
		/// aLoops must start empty, because aTempOpenings is built in step with it and indexes
		/// found in aLoops are used on aTempOpenings. Each part is cut at mid-depth, and every
		/// polygon after the first is a candidate hole if it passes through the element and exceeds
		/// 2500 mm².
		/// </summary>
		private void GetInnerLoopsOfLargeFace(ArrayList aMembers, ArrayList aOuterNotches, ref ArrayList aLoops)
		{
			if(aMembers.Count > 0 && aMembers[0] is Part)
			{
				Model.WorkPlaneHandler wph = _tsModel.GetWorkPlaneHandler();
				//Read current work plane
				Model.TransformationPlane tp = wph.GetCurrentTransformationPlane();
				//Read the CoordinateSystem of a model object
				Tekla.Structures.Geometry3d.CoordinateSystem tpg = (aMembers[0] as Part).GetCoordinateSystem();
				//Set work plane with transformation plane
				wph.SetCurrentTransformationPlane(new Model.TransformationPlane(tpg));

				try
				{
					List<Opening> aTempOpenings = new List<Opening>();

					foreach(Part part in aMembers)
					{
						Solid solid = part.GetSolid();

						Geom3d.Point p1 = new Geom3d.Point(solid.MinimumPoint.X,
							solid.MinimumPoint.Y, (solid.MinimumPoint.Z + solid.MaximumPoint.Z) / 2);
						Geom3d.Point p2 = new Geom3d.Point(solid.MinimumPoint.X,
							solid.MaximumPoint.Y, (solid.MinimumPoint.Z + solid.MaximumPoint.Z) / 2);
						Geom3d.Point p3 = new Geom3d.Point(solid.MaximumPoint.X,
							solid.MaximumPoint.Y, (solid.MinimumPoint.Z + solid.MaximumPoint.Z) / 2);

						ArrayList polygons = solid.Intersect(p1, p2, p3);
					
						// Index 0 is skipped; only the later polygons are examined as holes.
						for(int i = 1; i < polygons.Count; i++)
						{
							if(!IsThroughElement(polygons[i] as ArrayList, aMembers))
								continue;
						
							Opening newOpening = new Opening();
							newOpening.Type = OpeningTypeEnum.ON_EDGE;
							newOpening.Area = CalculatePolygonArea(polygons[i] as ArrayList);
						
							int s1 = -1;

							if(newOpening.Area > 2500)
							{
								int s2 = -1;

								// A hole already found in another part keeps the smaller of the
								// two areas, so a window cut through stacked walls is stored once,
								// at its tighter outline.
								if(ContainsXY(aLoops, polygons[i] as ArrayList, ref s1))
								{
									if(newOpening.Area < aTempOpenings[s1].Area)
									{
										aTempOpenings[s1] = newOpening;
										aLoops[s1] = polygons[i];
									}
								}
								else if(ContainsXY(aOuterNotches, polygons[i] as ArrayList, ref s2) == false)
								{
									aTempOpenings.Add(newOpening);
									aLoops.Add(polygons[i]);
								}
							}
						}				
					}
				}
				finally
				{
					wph.SetCurrentTransformationPlane(tp);
				}
			}
		}

		/// <summary>
		/// Counts vertex pairs within the tolerance in X and Y; a loop matches when the count
		/// reaches aLoop's vertex count. Example: two rectangles whose corners each lie within 40
		/// mm give 4 matches for 4 vertices. loopIndex must start at -1 so it ends on the 0-based
		/// index of the match; after a miss it is meaningless.
		/// </summary>
		private bool ContainsXY(ArrayList aLoopArray, ArrayList aLoop, ref int loopIndex)
		{
			bool contains = false;
			double mmTolerance = 40.0;

			double area = CalculatePolygonArea(aLoop);

			// Increase tolerance for large openings
			if(area > 40000.0)
				mmTolerance = 200.0;

			// Iterate through array of loops
			foreach(ArrayList aCompareLoop in aLoopArray)
			{
				// Increase loop index
				loopIndex++;

				// Counter for matching points
				int matchingVertices = 0;

				// Count matching points
				foreach(Geom3d.Point point2 in aCompareLoop)
				{
					// And compare the current point to all points in loop 'aLoop'
					foreach(Geom3d.Point point1 in aLoop)
					{
						if(true == IsSameXY(point1, point2, mmTolerance))
							matchingVertices++;
					}
				}

				// Check if polygon 'loop' was found from 'aLoopArray'
				if(matchingVertices >= aLoop.Count)
				{
					contains = true;
					break;
				}
			}

			return contains;
		}

		/// <summary>
		/// Z is ignored and the comparison is strict, so a difference equal to the tolerance does
		/// not match.
		/// </summary>
		private bool IsSameXY(Geom3d.Point point1, Geom3d.Point point2, double tolerance)
		{
			return Math.Abs(point1.X - point2.X) < tolerance &&
				Math.Abs(point1.Y - point2.Y) < tolerance;
		}

		/// <summary>
		/// Casts a vertical line through the vertex average of the opening, from Z -10000 to 10000
		/// in main part coordinates. If no part is hit the hole goes straight through. Otherwise
		/// each hit part is sliced at its own origin height through the opening's first three
		/// vertices, and the opening counts as through only when the number of holes centred within
		/// 200 mm of the opening centre equals the number of hit parts.
		/// </summary>
		private bool IsThroughElement(ArrayList aOpeningPoints, ArrayList aMembers)
		{
			bool snapThrough = true;

			// Return false if there's not enough points
			if(aOpeningPoints.Count < 3)
				return false;

			// Find middle point of the opening polygon
			Geom3d.Point middlePoint = GetMidPoint(aOpeningPoints);
			
			middlePoint.Z = -10000;
			
			Geom3d.Point upperMiddlePoint = new Geom3d.Point(
				middlePoint.X, middlePoint.Y, middlePoint.Z + 20000);

			Model.WorkPlaneHandler wph = _tsModel.GetWorkPlaneHandler();
			Model.TransformationPlane tp = wph.GetCurrentTransformationPlane();
			wph.SetCurrentTransformationPlane(new Model.TransformationPlane(_mainPart.GetCoordinateSystem()));

			
			try
			{
				ArrayList aPunchedElements = new ArrayList();

				foreach(Part part in aMembers)
				{
					Solid solid = part.GetSolid();
				
					// If the line hits the part, the opening is not through it
					ArrayList foundPolygons = solid.Intersect(middlePoint, upperMiddlePoint);
				
					if(foundPolygons.Count > 0)
					{
						snapThrough = false;
						aPunchedElements.Add(part);
					}
				}

				// Alternative approach
				if(snapThrough == false)
				{
					// Count intersecting elements and see if points were truly intersected elsewhere
					int effectiveIntersects = 0;
					// Copies are adjusted so the caller's polygon points keep their Z values.
					ArrayList aCopyOfOldPoints = CopyPoints(aOpeningPoints);

					foreach(Part part in aPunchedElements)
					{
						Solid solid = part.GetSolid();

						// Need to recreate the points, so they intersect the current element
						AdjustPointsToMiddle(part, ref aCopyOfOldPoints);

						ArrayList foundPolygons = solid.Intersect(
							aCopyOfOldPoints[0] as Geom3d.Point,
							aCopyOfOldPoints[1] as Geom3d.Point,
							aCopyOfOldPoints[2] as Geom3d.Point);

						for(int i = 1; i < foundPolygons.Count; i++)
						{
							Geom3d.Point foundMiddlePoint =
								GetMidPoint(foundPolygons[i] as ArrayList);

							// Check if middle point is the same as middle point in original polygon
							if(true == IsSameXY(middlePoint, foundMiddlePoint, 200))
								effectiveIntersects++;
						}
					}
				
					// Now are all the element's middle points same with opening
					if(effectiveIntersects == aPunchedElements.Count)
						snapThrough = true; // Yes, so we'll take this into account
				}
			}
			finally
			{
				wph.SetCurrentTransformationPlane(tp);
			}
			
			return snapThrough;
		}

		/// <summary>
		/// Overwrites Z of every point in place with the wall origin's Z in the current work plane,
		/// moving the slice plane to that wall.
		/// </summary>
		private static void AdjustPointsToMiddle(Part wall, ref ArrayList aPoints)
		{
			Tekla.Structures.Geometry3d.CoordinateSystem coordSpace = wall.GetCoordinateSystem();

			for(int i = 0; i < aPoints.Count; i++)
			{
				(aPoints[i] as Geom3d.Point).Z = coordSpace.Origin.Z;
			}
		}

		private static ArrayList CopyPoints(ArrayList aPoints)
		{
			ArrayList copyOfPoints = new ArrayList();

			foreach(Geom3d.Point point in aPoints)
				copyOfPoints.Add(new Geom3d.Point(point.X, point.Y, point.Z));

			return copyOfPoints;
		}

		/// <summary>
		/// Vertex average rather than area centroid; an empty list returns a new default point.
		/// </summary>
		private static Geom3d.Point GetMidPoint(ArrayList aPoints)
		{
			Geom3d.Point midPoint = new Geom3d.Point();

			if(aPoints.Count > 0)
			{
				double sumX = 0.0, sumY = 0.0, sumZ = 0.0;

				foreach(Geom3d.Point point in aPoints)
				{
					sumX += point.X;
					sumY += point.Y;
					sumZ += point.Z;
				}

				midPoint.X = sumX / aPoints.Count;
				midPoint.Y = sumY / aPoints.Count;
				midPoint.Z = sumZ / aPoints.Count;
			}

			return midPoint;
		}

		/// <summary>
		/// A secondary Part counts as large when its AREA report property exceeds 1,000,000; if the
		/// property is not read, value stays 0 and the part is left out.
		/// </summary>
		private ArrayList GetLargeSecondaries(Assembly castUnit)
		{
			ArrayList largeSecondaries = new ArrayList();

			// Get all members of this assembly
			ArrayList members = castUnit.GetSecondaries();

			foreach(ModelObject modelObject in members)
			{
				if(modelObject is Part)
				{
					double value = 0.0;
					
					modelObject.GetReportProperty("AREA", ref value);

					if(value > 1000000.0)
						largeSecondaries.Add(modelObject);
				}
			}

			return largeSecondaries;
		}

		/// <summary>
		/// Secondaries of a sub-assembly are considered only when its main part passes the same
		/// AREA threshold, and each must pass it too.
		/// </summary>
		private ArrayList GetSubAssemblyWalls(Assembly castUnit)
		{
			ArrayList subAssemblyWalls = new ArrayList();

			// Get all sub assemblies of this assembly
			ArrayList subAssemblies = castUnit.GetSubAssemblies();

			foreach(Assembly subAssembly in subAssemblies)
			{
				ModelObject main = subAssembly.GetMainPart();
				double value = 0.0;

				if(main is Part)
				{
					main.GetReportProperty("AREA", ref value);

					if(value > 1000000.0)
					{
						subAssemblyWalls.Add(main);

						ArrayList secondaries = subAssembly.GetSecondaries();

						foreach(Part part in secondaries)
						{							
							value = 0.0;
							part.GetReportProperty("AREA", ref value);

							if(value > 1000000.0)
								subAssemblyWalls.Add(part);
						}
					}
				}
			}

			return subAssemblyWalls;
		}

		/// <summary>
		/// The box is seeded from the first member's solid, then every member, the first included,
		/// widens it in that member's coordinate system. A member whose Z extent exceeds its X
		/// extent and whose X limit lies within 50 of the box built so far sets cornerWidthX to its
		/// Z extent; the last such member wins, so member order matters. Example: X 5850..6000 with
		/// Z extent 1200 against maxX 6000 sets cornerWidthX to 1200. A null or empty list leaves
		/// bBox at zeros.
		/// </summary>
		private void GetBoundingBoxOfWalls(ArrayList aMembers,
			ref BoundingBox bBox, ref double cornerWidthX, ref double cornerWidthY)
		{
			if(aMembers != null && aMembers.Count > 0)
			{
				double minX = 1e7;
				double minY = 1e7;
				double maxX = -1e7;
				double maxY = -1e7;

				Model.Model model = new Model.Model();
				Model.WorkPlaneHandler wph = model.GetWorkPlaneHandler();
				Model.TransformationPlane tp = wph.GetCurrentTransformationPlane();

				Model.Part part = aMembers[0] as Model.Part;
				wph.SetCurrentTransformationPlane(new Model.TransformationPlane(part.GetCoordinateSystem()));

				try
				{
					// First set min and max values for bounding box
					Solid solid = part.GetSolid();

					maxX = solid.MaximumPoint.X;
					maxY = solid.MaximumPoint.Y;
					minX = solid.MinimumPoint.X;
					minY = solid.MinimumPoint.Y;

					foreach(Part aPart in aMembers)
					{
						solid = aPart.GetSolid();
					
						double height = Math.Abs(solid.MaximumPoint.Z - solid.MinimumPoint.Z);
						double longSide = Math.Abs(solid.MaximumPoint.X - solid.MinimumPoint.X);
						if(height > longSide)
						{					
							if(Math.Abs(solid.MaximumPoint.X - maxX) < 50 ||
								Math.Abs(solid.MinimumPoint.X - minX) < 50)
							{
								cornerWidthX = height;
							}
						}

						if(solid.MinimumPoint.X < minX)
							minX = solid.MinimumPoint.X;
						if(solid.MinimumPoint.Y < minY)
							minY = solid.MinimumPoint.Y;
						if(solid.MaximumPoint.X > maxX)
							maxX = solid.MaximumPoint.X;
						if(solid.MaximumPoint.Y > maxY)
							maxY = solid.MaximumPoint.Y;
					}

					// Only set values if there was any effect
					if(maxX > -1e6 && maxY > -1e6 && minX < 1e6 && minY < 1e6)
					{
						bBox.MaxX = maxX;
						bBox.MaxY = maxY;
						bBox.MinX = minX;
						bBox.MinY = minY;
					}
				}
				finally
				{
					wph.SetCurrentTransformationPlane(tp);
				}
			}
		}

		#endregion
	}
}
