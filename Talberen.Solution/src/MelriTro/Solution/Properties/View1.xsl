<?xml version="1.0" encoding="UTF-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:my="http://schemas.microsoft.com/office/infopath/2003/myXSD/{{ColonDate}}">
<xsl:output method="html" indent="no"/>
<xsl:template match="my:myFields">
<html><head></head><body><object classid="clsid:b2f90dda-f8b7-4cb1-8b37-84bcc121b79b"><param NAME="FormViewId" VALUE="{{FormViewId}}"/><param NAME="Layout" VALUE="{{Layout}}"/><param NAME="Locale" VALUE="{{Locale}}"/><param NAME="Form Factor" VALUE="{{Form Factor}}"/></object></body></html>
</xsl:template>
</xsl:stylesheet>
