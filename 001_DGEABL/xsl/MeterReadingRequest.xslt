<?xml version="1.0" encoding="utf-8"?>
<!-- The meter reading request body: one table row for each meter that MT_GetMeterReadingRequestData returns. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/">
    <table border="1">
      <tr><th>Equipment</th><th>Serial Number</th><th>Meter</th><th>Description</th><th>Last Reading</th><th>Last Reading Date</th><th>Reading</th></tr>
      <xsl:for-each select="/*/*">
        <tr>
          <td><xsl:value-of select="EquipmentNumber" /></td>
          <td><xsl:value-of select="SerialNumber" /></td>
          <td><xsl:value-of select="MeterType" /></td>
          <td><xsl:value-of select="Description" /></td>
          <td><xsl:value-of select="LastDisplay" /></td>
          <td><xsl:value-of select="substring(LastReadingDate, 1, 10)" /></td>
          <td></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
