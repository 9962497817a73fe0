/*
 * Holds one map tile's position, image, atlas and tile identifiers, and decodes its animation byte
 * into a frame count and blend flag at construction; a zero or negative byte leaves both unset.
 */
namespace WpfApp1
{
	public class MapTileInfo
	{
		public bool isBlend;

		public MapTileInfo(int _mapX, int _mapY, int _FrImg, int _atlasType, int _tileArea, int _tileID, int _aniFrame)
		{
			mapX = _mapX;
			mapY = _mapY;
			FrImg = _FrImg;
			atlasType = _atlasType;
			tileArea = _tileArea;
			tileID = _tileID;
			aniFrame = _aniFrame;

			if (aniFrame > 0)
			{
				//高位表示混合帧，低7位为帧数
				if ((aniFrame & 128) > 0)
				{
					// For example, aniFrame 130 gives frameNum 2 and isBlend true, while 128
					// leaves both unset.
					int blendFrame = aniFrame & 127;
					if (blendFrame > 0)
					{
						frameNum = blendFrame;
						isBlend = true;
					}
				}
				else
				{
					frameNum = aniFrame;
				}
			}
		}

		public int mapX { get; set; }
		public int mapY { get; set; }
		public int FrImg { get; set; }
		public int atlasType { get; set; }
		public int tileArea { get; set; }
		public int tileID { get; set; }
		public int frameNum { get; set; }
		public int aniFrame { get; set; }
	}
}
